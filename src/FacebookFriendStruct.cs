/*
 * Plain data for one leaderboard entry, filled by FacebookManager from Graph and Firebase.
 */
using UnityEngine;

public class FacebookFriendStruct
{
    public string ID;
    public string name;
    public int rank;
    public float score;
    public bool itsMe;
    public Texture2D image;
}
