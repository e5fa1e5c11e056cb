/*
 * Serializable prefab set for opponents and the milestone item.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class ItemPrefabs {
    public List<GameObject> opponents;
    public GameObject milestone;
}
