/*
 * Plays a card animation for each crate loot in turn, rendering a separately instantiated
 * animation scene into a RawImage through a RenderTexture. Init shows the first loot. Each
 * claimReward adds any fragment compensation, then animates to the next loot or closes after the
 * last one. OnEnable must run before Init because it creates the animation instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One crate result: the tuning won, the pieces gained and collected, and a compensation
/// multiplier.
/// </summary>
public class Lootinfo
{
	public BaseTuning info;
	public int pieces;
	public int collected;
	public int compensate;
	public eCrateType type;
}
public class VerticalBoxOpenCanvas : MonoBehaviour
{
	[SerializeField]
	Text Description;
	[SerializeField]
	GameObject ClaimFragmentButton;
	[SerializeField]
	private RawImage rawImage;
    [SerializeField] private BoxOpenInfo cardAnimPrefab;
    private BoxOpenInfo cardAnimInstance;
    private AlbumItem CardItem;
    private int crateLootIndex;
    private Lootinfo[] crateLoots;
    private RenderTexture renderTexture;
    private int compensationFragmentPrice;

    public void close ()
	{
		SetupManager.Instance.SaveProfile ();
		CanvasManager.Instance.DestroyCratePopupCanvas ();
	}
    public void claimReward (int priceType)
    {
        Profile profile = Profile.Instance;
        // compensationFragmentPrice is 0 for loot without compensation, so this adds nothing but
        // still records an event.
        profile.Fragment += compensationFragmentPrice;
        RecordCompensation("fragment", compensationFragmentPrice);

		if (++crateLootIndex < crateLoots.Length)
		{
		    cardAnimInstance.CardOut(delegate
			{
				Setup(crateLoots[crateLootIndex]);
                cardAnimInstance.CardIn();
			});
		}
		else
		{
			close ();
		}
	}

	void RecordCompensation (string type, int amount)
	{
        UpsightAdManager.Instance.RecordCustomEvent("resource." + type + ".gained.box_compensation." + amount);
	}

	void OnEnable ()
	{
		CanvasManager.Instance.escapeDelegates.Add (DoNothing);
		cardAnimInstance = Instantiate(cardAnimPrefab);
		Camera boxAnimCamera = cardAnimInstance.animCamera;
		CardItem = cardAnimInstance.cardItem;
		Rect rect = rawImage.rectTransform.rect;
		// Sized from the RawImage rect at enable time, with a 24-bit depth buffer.
		renderTexture = new RenderTexture((int)rect.width, (int)rect.height, 24);
		boxAnimCamera.targetTexture = renderTexture;
		rawImage.texture = renderTexture;
	}

	void OnDisable()
	{
		CanvasManager.Instance.escapeDelegates.Remove(DoNothing);
		Destroy(cardAnimInstance.gameObject);
		Destroy(renderTexture);
	}

	/// <summary>
	/// Registered for Escape so the back key does nothing while the crate is open.
	/// </summary>
	void DoNothing ()
	{
	}

	public void Init (Lootinfo[] loots, eCrateType type)
	{
		// Null or empty loot leaves the canvas unchanged.
		if (loots != null && loots.Length > 0)
		{
			crateLootIndex = 0;
			crateLoots = loots;

			Lootinfo loot = crateLoots[crateLootIndex];

			TeamCarsType carType = TuningManager.Instance.GetCarsType((DriverTuning)TuningManager.Instance.GetSelectedDriverTuning());
            Setup (loot);
			cardAnimInstance.StartOpening (type, carType);
		}
	}
	void Setup(Lootinfo loot)
	{
		CardItem.Tuning = loot.info;
		if (loot.compensate == 0)
		{
			bool complete = loot.collected >= loot.info.Pieces;
			Description.text = (complete) ? Localization.GetString ("Claim::Completed") : string.Format (Localization.GetString ("Claim::GotPieces"), loot.pieces);
			ClaimFragmentButton.SetActive (true);
			compensationFragmentPrice = 0;
			ClaimFragmentButton.GetComponentInChildren<Text> ().text = Localization.GetString ("Claim::ClaimReward");
		}
		else
		{
            Description.text = Localization.GetString("Claim::Fragments");
			ClaimFragmentButton.SetActive (true);
			// For example, FragmentPieces of 5 with compensate 2 gives 10 fragments.
			compensationFragmentPrice = TuningManager.Instance.FragmentPieces (loot.info) * loot.compensate;
			ClaimFragmentButton.GetComponentInChildren<Text> ().text = string.Format(Localization.GetString ("Claim::ClaimFragment"), compensationFragmentPrice);
		}
		CardItem.UpdateItem ();
    }
    void Update()
    {
        // Overrides Setup's SetActive(true) each frame, hiding the button and text until the card
        // animation is ready.
        bool cardReady = cardAnimInstance.IsReady;
        ClaimFragmentButton.SetActive(cardReady);
        Description.gameObject.SetActive(cardReady);
    }
}
