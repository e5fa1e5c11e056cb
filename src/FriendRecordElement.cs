/*
 * Plain data holder for one friend's record value, name, nearest enemy car, canvas and image.
 */
using UnityEngine;

public class FriendRecordElement
{
    public float record;
    public string name;
    public Transform closestEnemyCar;
    public float closestEnemyDistance = float.MaxValue;
    public Canvas canvas;
    public Texture2D image;

}
