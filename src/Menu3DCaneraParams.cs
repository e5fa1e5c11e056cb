/*
 * Holds menu camera placement values. Awake replaces relativePos with (3.5, 3), overriding the
 * initializer and any serialized value.
 */
using UnityEngine;

public class Menu3DCaneraParams : MonoBehaviour {

  [HideInInspector]
	public MeshRenderer alphaQuad;
  [HideInInspector]
  public Vector2 relativePos = new Vector2(2.9f, 3.2f);
  [HideInInspector]
  public float angle = 33f;

  void Awake()
  {
    relativePos = new Vector2(3.5f, 3f);
    angle = 33f;
  }
}
