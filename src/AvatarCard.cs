/*
 * One selectable driver card in a scrolling picker. Selecting a card stores its driverId in the
 * profile, then rebuilds the header and the 3D car from the driver that TuningManager reports as
 * selected, so the profile write must come first. A static reference to the last selected card
 * lets each new selection turn the previous card's highlight off, so only one card shows as
 * selected at a time.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarCard : MonoBehaviour {
	/// <summary>
	/// Shared by all cards; null until the first SelectDriver call.
	/// </summary>
	private static AvatarCard ActualSelected;
	public static ScrollToCenter selectScroller;
	public int driverId;
	public bool selected;

	public Text lastName;
	public Text firstName;
	public Image number;
	public Image cardImage;
	public Image DriverImage;
	public Image PaintjobImage;
	public Image carLogo;
	public GameObject selectedGameobject;
	public GameObject actualcardMarker;
	public GameObject shadow;

	private GuiColorer[] guiColorers;

	private void Start () {
		SetColorizedGui();
	}

	public void SetColorizedGui() {
		// Start tags the colorers only once, so call this again after changing driverId.
		guiColorers = gameObject.GetComponentsInChildren<GuiColorer>();
		for(int i=0; i<guiColorers.Length; i++) {
			guiColorers[i].OwnDriverId = driverId;
		}
	}

	private void SetHeaderInfos () {
		string[] names = TuningManager.Instance.GetSelectedDriverTuning().NameID.Split(' ');

		CanvasManager.Instance.headerCanvas.lname.text = string.Empty;
		CanvasManager.Instance.headerCanvas.fname.text = string.Empty;

		// The first word goes to fname and the rest are appended to lname with a space each: "Aa
		// Bb Cc" gives fname "Aa" and lname "Bb Cc " (with a trailing space).
		for (int i = 0; i < names.Length; i++) 
		{
			if(i < 1)
				CanvasManager.Instance.headerCanvas.fname.text = names[i];
			else
				CanvasManager.Instance.headerCanvas.lname.text += names[i] + " ";
		}


		DriverTuning driverTun = (DriverTuning)TuningManager.Instance.GetSelectedDriverTuning();
		CanvasManager.Instance.headerCanvas.team.text = TuningManager.Instance.GetSelectedDriverTuning().Team;
		CanvasManager.Instance.headerCanvas.actualPilot.sprite = driverTun.DriverImage;
		CanvasManager.Instance.headerCanvas.number.sprite = driverTun.RaceNumberImage;
		CanvasManager.Instance.headerCanvas.SetLogo();
	}

	private void SetCarInfos () {
		TeamCarsType carType = TuningManager.Instance.GetCarsType((DriverTuning)TuningManager.Instance.GetSelectedDriverTuning());
		Profile.Instance.SetSelectedCar((int)carType);
		// The texture path joins the car type name, the paint job name and "Paint1" with
		// underscores.
		Profile.Instance.diffuseTexture = "Racecars/Paint Scheme Textures/" + carType.ToString() + "_" + TuningManager.Instance.GetSelectedDriverTuning().PaintJobName + "_Paint1";
		if(Vendor3d.Instance != null && Vendor3d.Instance.refreshVendor != null)
			Vendor3d.Instance.refreshVendor();
		Menu3d.Instance.GetCar();
	}
	
	public void SelectDriver (bool snapping = false) {
		Profile.Instance.selectedDriver = driverId;
		GuiColorer.Refresh();

		if (ActualSelected != null) {
			ActualSelected.selected = false;
			ActualSelected.selectedGameobject.SetActive(false);
			ActualSelected.shadow.SetActive(true);
		}

		selected = true;
		selectedGameobject.SetActive(true);
		shadow.SetActive(false);
		ActualSelected = this;
		SetHeaderInfos();
		SetCarInfos();
		// Snapping is opt-in and is skipped when no scroller has been registered.
		if (selectScroller != null && snapping)
			selectScroller.SnapTo(gameObject.GetComponent<RectTransform>());
	}

	public bool IsSelecting() {
		return selectScroller.IsSelecting();
	}
}
