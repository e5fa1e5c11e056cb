/*
 * Crate slot whose type defaults to Empty. It holds serialized references to a time label, an open
 * button, a video button with its label, and an HCButton with its price label. Update returns at
 * once while the type is Empty.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class QueueCrate : MonoBehaviour
{
	public enum eQueueCrateType { Empty = 0, Small = 1, Medium = 2, Large = 3 }
	public eQueueCrateType type = eQueueCrateType.Empty;

	[SerializeField]
	private Text            timeRemainingLabel;

	[SerializeField]
	private GameObject      OpenButton;
	[SerializeField]
	private GameObject      VideoButton;
	[SerializeField]
	private Text            VideoButtonLabel;
	[SerializeField]
	private GameObject      HCButton;
	[SerializeField]
	private Text            HCButtonPriceLabel;

	public void Init( LootCrate properties )
	{

	}

	private void Update()
	{
		if( type == eQueueCrateType.Empty )
			return;


	}
}
