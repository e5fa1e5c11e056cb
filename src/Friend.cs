using UnityEngine;

/// <summary>
/// A friend known by ID, with name and picture.
/// </summary>
public class Friend
{
    public string ID;
    public string name;
    public string photoPath;
    public Texture2D photo;

    public Friend(string ID, string name, string photoPath, Texture2D photo)
    {
        this.ID = ID;
        this.name = name;
        this.photoPath = photoPath;
        this.photo = photo;
    }
}
