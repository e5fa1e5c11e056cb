/*
 * Runs the main-menu options screen. On enable it reads the profile's music, sound, control,
 * helper and notification flags into BoolPair entries and shows them on the widgets. Each handler
 * then writes its change straight to Profile.Instance and to the entry's curValue. Graphics
 * quality is only stepped locally here, and it is stored and applied when the screen is disabled.
 * On disable, the entries that differ from their starting value decide whether the profile is
 * saved and what goes into a single analytics event. The sign panel and the Facebook button pass
 * account changes to FirebaseManager, SetupManager and FacebookManager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class OptionsCanvas : MonoBehaviour
{
	// New Graphics Options
	[SerializeField] private Text qualityText;
	[SerializeField] private Slider qualitySlider;
	/// <summary>
	/// Level read when the screen opens. DoneQuality and OnDisable compare it with qualityLevel to
	/// decide whether to store, apply and report the level.
	/// </summary>
	private QualityLevel startQuality;
	/// <summary>
	/// Working level moved by NextQualityLevel and PreQualityLevel. Only the label follows it until
	/// DoneQuality runs.
	/// </summary>
	private QualityLevel qualityLevel;

	private enum OptionNames
	{
		control,
		music,
		sound,
		helper,
		notification_crate,
		notification_sunoco,
		notification_activities,
		notification_event,
	}

	/// <summary>
	/// Keeps the value read on enable next to the current one. Toggling twice brings IsChanged back
	/// to false: music on -&gt; off -&gt; on counts as unchanged, so that option neither triggers a
	/// save nor appears in the analytics event.
	/// </summary>
	private class BoolPair
	{
		private bool defValue;
		public bool curValue;

		public BoolPair(bool def) { defValue = curValue = def; }

		public bool IsChanged
		{
			get { return defValue != curValue; }
		}
	}

	[SerializeField] private GameObject musicToggle;
	[SerializeField] private GameObject sfxToggle;
	[SerializeField] private Toggle helperToggle;

	[SerializeField] private GameObject fbLoginButton;
	[SerializeField] private Text fbLoginText;
	[SerializeField] private Text signButtonText;
	/// <summary>
	/// OnEnable overwrites all eight keys each time, so the starting values come from the profile
	/// as it is when the screen opens.
	/// </summary>
	private Dictionary<OptionNames, BoolPair> options = new Dictionary<OptionNames, BoolPair>();

	[Space(10f)]
	[SerializeField] private Toggle localNotificationCrate;
	[SerializeField] private Toggle localNotificationSunoco;
	[SerializeField] private Toggle localNotificationActivities;
	[SerializeField] private Toggle localNotificationEvent;

	[SerializeField] private Text controlText;
	[SerializeField] private Image controlImage;
	[SerializeField] private Sprite tapSprite;
	[SerializeField] private Sprite swipeSprite;
	[SerializeField] private Text playerID;

	[Header("Sign Panel")]
	[SerializeField] private GameObject signPanel;
	[SerializeField] private Button signCancelBtn;
	[SerializeField] private Button signInBtn;
	[SerializeField] private Button signInWithCopyBtn;
	[Space(8f)]
	[SerializeField] private Text cancelBtnText;
	[SerializeField] private Text signInBtnText;
	[SerializeField] private Text signInWithCopyBtnText;
	[Space(8f)]
	[SerializeField] private Text title;
	[SerializeField] private Text description;

	private int initialQualityLevel;

	private void AddListeners()
	{
		helperToggle.onValueChanged.AddListener(OnHelperStateChanged);

		localNotificationCrate.onValueChanged.AddListener(LocalNotificationCrate);
		localNotificationSunoco.onValueChanged.AddListener(LocalNotificationSunoco);
		localNotificationActivities.onValueChanged.AddListener(LocalNotificationActivities);
		localNotificationEvent.onValueChanged.AddListener(LocalNotificationEvent);
	}
	/// <summary>
	/// Clears the handlers added by AddListeners so that enable/disable cycles don't stack them.
	/// </summary>
	private void RemoveListeners()
	{
		helperToggle.onValueChanged.RemoveAllListeners();

		localNotificationCrate.onValueChanged.RemoveAllListeners();
		localNotificationSunoco.onValueChanged.RemoveAllListeners();
		localNotificationActivities.onValueChanged.RemoveAllListeners();
		localNotificationEvent.onValueChanged.RemoveAllListeners();
	}
	private void OnEnable()
	{
		// Paired with the Remove in OnDisable. While this screen is open, the escape action
		// returns to the main menu.
		CanvasManager.Instance.escapeDelegates.Add(BackToMenu);
		InitQuality();

		// Sound flags come from the volumes: any non-zero volume counts as on. The handlers below
		// only ever write 1 or 0.
		options[OptionNames.music] = new BoolPair(Profile.Instance.music_volume != 0);
		options[OptionNames.sound] = new BoolPair(Profile.Instance.effect_volume != 0);
		options[OptionNames.control] = new BoolPair(Profile.Instance.swipeControl);
		options[OptionNames.helper] = new BoolPair(Profile.Instance.IngameHelper);

		options[OptionNames.notification_crate] = new BoolPair(Profile.Instance.localNotificationCrate);
		options[OptionNames.notification_sunoco] = new BoolPair(Profile.Instance.localNotificationSunoco);
		options[OptionNames.notification_activities] = new BoolPair(Profile.Instance.localNotificationActivities);
		options[OptionNames.notification_event] = new BoolPair(Profile.Instance.localNotificationEvent);

		// Music and sound have no Toggle. A check GameObject is shown or hidden, and
		// ChangeMusicState or ChangeSoundState flips it.
		musicToggle.SetActive(options[OptionNames.music].curValue);
		sfxToggle.SetActive(options[OptionNames.sound].curValue);
		helperToggle.isOn = options[OptionNames.helper].curValue;

		localNotificationCrate.isOn = options[OptionNames.notification_crate].curValue;
		localNotificationSunoco.isOn = options[OptionNames.notification_sunoco].curValue;
		localNotificationActivities.isOn = options[OptionNames.notification_activities].curValue;
		localNotificationEvent.isOn = options[OptionNames.notification_event].curValue;

		// Control starts as the profile's swipe flag: true shows the swipe text and sprite, false
		// shows tap.
		SetControlText(options[OptionNames.control].curValue);

		// The label reflects the connection mode at the time the screen opens. OnSignButton picks
		// the panel content from the same mode.
		signButtonText.text = FirebaseManager.Instance.ConnectionMode == ConnectionMode.Social ? "SIGN OUT" : "SIGN IN";

		// Listeners are registered only after isOn is assigned above. Assigning a different isOn
		// fires onValueChanged, which would otherwise call the handlers during setup.
		AddListeners();
		InitSignPanel();

		// The ID shown is the Base64 of UserID's UTF-8 bytes. For example, "ab" gives bytes 0x61
		// 0x62, which encode to "YWI=".
		byte[] bytesToEncode = Encoding.UTF8.GetBytes(FirebaseManager.Instance.UserID);
		playerID.text = System.Convert.ToBase64String(bytesToEncode);
	}
	private void OnDisable()
	{
		CanvasManager.Instance.escapeDelegates.Remove(BackToMenu);
		RemoveListeners();
		DoneQuality();

		// analytics
		bool changed = false;
		Dictionary<string,object> data = new Dictionary<string, object>();
		// Only entries that differ from their starting value are reported. Keys are the enum
		// names; values are "on"/"off", or "swipe"/"tap" for control.
		foreach (KeyValuePair<OptionNames, BoolPair> p in options)
		{
			if (p.Value.IsChanged)
			{
				changed = true;
				if (p.Key == OptionNames.control) data.Add(p.Key.ToString(), (p.Value.curValue ? "swipe" : "tap"));
				else data.Add(p.Key.ToString(),(p.Value.curValue?"on":"off"));
			}
		}
		// Only option changes call SaveProfile. A quality change on its own is kept in PlayerPrefs
		// by DoneQuality.
		if(changed) SetupManager.Instance.SaveProfile();
		
		if (startQuality != qualityLevel)
		{
			// Reported as the lower-cased enum name, for example VeryHigh becomes "veryhigh".
			data.Add("quality", qualityLevel.ToString().ToLower());
		}
		// No event is sent when nothing changed or when UpsightAdManager has no instance.
		if (data.Count > 0 && UpsightAdManager.Instance != null)
		{
			UpsightAdManager.Instance.RecordCustomEvent("feature.changed", data);
		}
	}

	private void Update()
	{
		// Checked every frame so the label follows a login or logout that completes after
		// FacebookLogin has returned.
		if (FB.IsLoggedIn)
		{
			fbLoginText.text = "FACEBOOK\nLOGOUT";
		}
		else
		{
			fbLoginText.text = "FACEBOOK\nLOGIN";
		}
	}

	public void BackToMenu()
	{
		CanvasManager.Instance.DestroyOptionsCanvas();
		CanvasManager.Instance.CreateMainMenuCanvas();
		CanvasManager.Instance.EnableMenu3d(true);
	}

	/// <summary>
	/// Flips the stored entry rather than reading a widget, so it needs OnEnable to have filled
	/// options. The new state goes to the profile volume (1 or 0), the check object and the
	/// SoundManager mute together.
	/// </summary>
	public void ChangeMusicState()
	{
		Debug.Log("Music_In_" + options[OptionNames.music].curValue + " " + Profile.Instance.music_volume + " " + SoundManager.Instance.getCurrentMusic);
		bool state = !options[OptionNames.music].curValue;
		options[OptionNames.music].curValue = state;

		Profile.Instance.music_volume = state ? 1 : 0;
		musicToggle.SetActive(state);
		SoundManager.muteMusic(!state);
		Debug.Log("Music_Out_" + options[OptionNames.music].curValue + " " + Profile.Instance.music_volume + " " + SoundManager.Instance.getCurrentMusic);
	}

	public void ChangeSoundState()
	{
		Debug.Log("Sound_In_" + options[OptionNames.music].curValue + " " + Profile.Instance.music_volume + " " + SoundManager.Instance.getCurrentMusic);
		bool state = !options[OptionNames.sound].curValue;
		options[OptionNames.sound].curValue = state;

		Profile.Instance.effect_volume = state ? 1 : 0;
		sfxToggle.SetActive(state);
		SoundManager.muteSFX(!state);
		Debug.Log("Sound_Out_" + options[OptionNames.music].curValue + " " + Profile.Instance.music_volume + " " + SoundManager.Instance.getCurrentMusic);
	}

	/// <summary>
	/// The chained assignment gives the toggle's new value to both the profile and the entry.
	/// </summary>
	public void OnHelperStateChanged(bool on)
	{
		Profile.Instance.IngameHelper = options[OptionNames.helper].curValue = on;
	}

	/// <summary>
	/// Each notification toggle follows the same pattern: the profile field and the entry are
	/// updated together.
	/// </summary>
	public void LocalNotificationCrate(bool on)
	{
		Profile.Instance.localNotificationCrate = options[OptionNames.notification_crate].curValue = on;
	}
	public void LocalNotificationSunoco(bool on)
	{
		Profile.Instance.localNotificationSunoco = options[OptionNames.notification_sunoco].curValue = on;
	}
	public void LocalNotificationActivities(bool on)
	{
		Profile.Instance.localNotificationActivities = options[OptionNames.notification_activities].curValue = on;
	}
	public void LocalNotificationEvent(bool on)
	{
		Profile.Instance.localNotificationEvent = options[OptionNames.notification_event].curValue = on;
	}

	#region QUALITY
	private void InitQuality()
	{
		// The stored GraphicsQuality wins. When that key is absent, the level computed by
		// QualityManager is used.
		startQuality = (QualityLevel) PlayerPrefs.GetInt("GraphicsQuality", (int) QualityManager.CalculateQualityLevel());
		qualityLevel = startQuality;
		SetQuallityText(qualityLevel);
	}

	private void DoneQuality()
	{
		// Stores and applies the level only if it changed. Stepping through the whole cycle back
		// to the start leaves the two levels equal, so nothing is written.
		if (startQuality != qualityLevel)
		{
			PlayerPrefs.SetInt("GraphicsQuality", (int) qualityLevel);
			PlayerPrefs.Save();
			QualityManager.SetQuality(qualityLevel, true);
		}
	}
	private void SetQuallityText(QualityLevel qLevel)
	{
		// A value outside these four cases leaves the label as it was.
		switch (qLevel)
		{
			case QualityLevel.Low:
				qualityText.text = Localization.GetString("DETAIL::LOW");
				break;
			case QualityLevel.Medium:
				qualityText.text = Localization.GetString("DETAIL::MEDIUM");
				break;
			case QualityLevel.High:
				qualityText.text = Localization.GetString("DETAIL::HIGH");
				break;
			case QualityLevel.VeryHigh:
				qualityText.text = Localization.GetString("DETAIL::ULTRA");
				break;
		}
	}
	/// <summary>
	/// Steps up and wraps. From VeryHigh the increment goes past VeryHigh, so the level becomes
	/// Low. Only the label changes here.
	/// </summary>
	public void NextQualityLevel()
	{
		qualityLevel++;
		if (qualityLevel > QualityLevel.VeryHigh)
		{
			qualityLevel = QualityLevel.Low;
		}
		SetQuallityText(qualityLevel);
	}
	/// <summary>
	/// Mirror of NextQualityLevel: going below Low wraps to VeryHigh.
	/// </summary>
	public void PreQualityLevel()
	{
		qualityLevel--;
		if (qualityLevel < QualityLevel.Low)
		{
			qualityLevel = QualityLevel.VeryHigh;
		}
		SetQuallityText(qualityLevel);
	}
	#endregion

	public void FacebookLogin()
	{
		// Logs out when already logged in, otherwise starts the login flow. Update refreshes the
		// label.
		if (FB.IsLoggedIn)
		{
			FacebookManager.Instance.CallFBLogout();
		}
		else
		{
			FacebookManager.Instance.FBlogin();
		}
	}

	public void OnResetIngameTutorial()
	{
		Profile.Instance.ResetIngameTutorial();
	}

	private void InitSignPanel()
	{
		cancelBtnText.text = Localization.GetString("SIGNIN::CANCEL");

		// The cancel listener is cleared before being added, so re-enabling doesn't attach a
		// second one. The panel stays hidden until OnSignButton.
		signCancelBtn.onClick.RemoveAllListeners();
		signCancelBtn.onClick.AddListener(delegate
		{
			signPanel.gameObject.SetActive(false);
		});

		signPanel.SetActive(false);
	}
	/// <summary>
	/// Rebuilds the panel from the current connection mode each time it is pressed. Listeners are
	/// cleared first so that one click runs one handler, even after earlier openings.
	/// </summary>
	public void OnSignButton()
	{
		if (FirebaseManager.Instance.ConnectionMode == ConnectionMode.Social)
		{
			// panel initializing for sign out
			title.text = Localization.GetString("SIGNIN::TITLE2");
			description.text = Localization.GetString("SIGNIN::DESC1");
			signInBtnText.text = Localization.GetString("SIGNIN::TITLE2");
			signInBtn.onClick.RemoveAllListeners();
			// Signing out switches to Guest and closes both this canvas and the header canvas.
			signInBtn.onClick.AddListener(delegate
			{
				SetupManager.Instance.ChangeConnectionMode(ConnectionMode.Guest, false);
				CanvasManager.Instance.DestroyOptionsCanvas();
				CanvasManager.Instance.DestroyHeaderCanvas();
			});
			signInBtn.gameObject.SetActive(true);
			// In sign-out mode only one action button is shown.
			signInWithCopyBtn.gameObject.SetActive(false);
		}
		else
		{
			// panel initializing for sign in
			title.text = Localization.GetString("SIGNIN::TITLE1");
			description.text = Localization.GetString("SIGNIN::DESC2");
			signInBtnText.text = Localization.GetString("SIGNIN::SIGNIN1");
			signInWithCopyBtnText.text = Localization.GetString("SIGNIN::SIGNIN2");

			signInBtn.onClick.RemoveAllListeners();
			signInBtn.onClick.AddListener(delegate
			{
				SetupManager.Instance.ChangeConnectionMode(ConnectionMode.Social, false);
				CanvasManager.Instance.DestroyOptionsCanvas();
				CanvasManager.Instance.DestroyHeaderCanvas();
			});
			signInWithCopyBtn.onClick.RemoveAllListeners();
			// Same as the sign-in button, except it passes true as the second ChangeConnectionMode
			// argument.
			signInWithCopyBtn.onClick.AddListener(delegate
			{
				SetupManager.Instance.ChangeConnectionMode(ConnectionMode.Social, true);
				CanvasManager.Instance.DestroyOptionsCanvas();
				CanvasManager.Instance.DestroyHeaderCanvas();
			});
			signInBtn.gameObject.SetActive(true);
			signInWithCopyBtn.gameObject.SetActive(true);
		}
		signPanel.SetActive(true);
	}

	#region INPUT CONTROL METHOD
	private void SetControlText(bool isSwipe)
	{
		controlText.text = Localization.GetString(isSwipe ? "CONTROL::SWIPE" : "CONTROL::TAP");
		controlImage.sprite = isSwipe ? swipeSprite : tapSprite;
	}

	/// <summary>
	/// The profile and the label are updated even when Gestures.Instance is absent; only the live
	/// gesture switch is skipped.
	/// </summary>
	public void ControlMethod()
	{
		bool state = !options[OptionNames.control].curValue;
		Profile.Instance.swipeControl = state;
		if (Gestures.Instance)
		{
			Gestures.Instance.ChangeControl(state);
		}

		options[OptionNames.control].curValue = state;
		SetControlText(state);
	}
	#endregion

	/// <summary>
	/// Replaces this canvas with the credits canvas. OpenLegal does the same for the legal canvas.
	/// </summary>
	public void OpenCredits()
	{
		CanvasManager.Instance.DestroyOptionsCanvas();
		CanvasManager.Instance.CreateCreditsCanvas();
	}
	public void OpenLegal()
	{
		CanvasManager.Instance.DestroyOptionsCanvas();
		CanvasManager.Instance.CreateLegalCanvas();
	}

	public void MailToSupport()
	{
		// Opens the support contact page through Application.OpenURL.
		Application.OpenURL("https://support.example/contact");
	}
}
