using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The fields are private and not serialized, so the Inspector cannot set them.
/// </summary>
public class ButtonStateController : MonoBehaviour {
    private Image BackGround;
    private Text ButtonText;
    private Image Icon;
    

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
