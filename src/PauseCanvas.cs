/*
 * Drives the in-race pause screen. OnEnable reads the profile's music, sound, helper and control
 * flags into BoolPair entries, records the active camera name, shows the mission panel only in
 * mission mode, and mutes audio through OnPauseMute. The handlers change the profile, camera and
 * graphics quality immediately, while CheckSave compares against the starting values. Leaving goes
 * through ShowHUD to resume the race or ToMainMenu to quit it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Pause screen. Settings apply immediately, but the profile save, the quality write, the analytics
/// event and the unmute happen in CheckSave. CheckSave runs from ShowHUD or ToMainMenu (the confirmed
/// leave), not from OnDisable.
/// </summary>
public class PauseCanvas : MonoBehaviour
{
	// New Graphics Options
	[SerializeField] private Text qualityText;
	[SerializeField] private Slider qualitySlider;
	private QualityLevel startQuality;
	private QualityLevel qualityLevel;

	private enum OptionNames
	{
		music,
		sound,
		helper,
		control,
	}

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

	[SerializeField] private GameObject musicCheckImageGO;
	[SerializeField] private GameObject sfxCheckImageGO;

	[SerializeField] private GameObject missionPanel;

	[SerializeField] private Toggle helperToggle;

	[SerializeField] private Text cameraText;
	[SerializeField] private Text controlText;
	[SerializeField] private Image controlImage;
	[SerializeField] private Sprite tapSprite;
	[SerializeField] private Sprite swipeSprite;
	[SerializeField] private Image trackLogo;

	[SerializeField] private GameObject[] debugObjects;

	private Dictionary<OptionNames, BoolPair> options = new Dictionary<OptionNames, BoolPair>();

	/// <summary>
	/// Camera name when the screen opens. A different name in CheckSave forces a profile save but
	/// adds no analytics entry.
	/// </summary>
	string activeCameraName;

	private void Awake()
	{
		// Debug objects start hidden. ShowDebugPanel opens a separate debug panel instead.
		if (debugObjects != null)
		{
			for (int i = 0; i < debugObjects.Length; i++)
			{
				debugObjects[i].SetActive(false);
			}
		}
	}

	private void OnEnable()
	{
		CanvasManager.Instance.escapeDelegates.Add(ShowHUD);
		// Removed again in CheckSave. isOn is set further down, after this registration.
		helperToggle.onValueChanged.AddListener(OnHelperStateChanged);

		if (GameMode.gameMode == eGameMode.eGM_Mission)
		{
			missionPanel.SetActive(true);
		}
		else
		{
			missionPanel.SetActive(false);
		}

		cameraText.text = activeCameraName = CameraManager.Instance.ActiveCameraName();
		trackLogo.sprite = TuningManager.currentTrack.TrackLogoSprite;

		InitQuality();
		options[OptionNames.music] = new BoolPair(Profile.Instance.music_volume != 0);
		options[OptionNames.sound] = new BoolPair(Profile.Instance.effect_volume != 0);
		options[OptionNames.control] = new BoolPair(Profile.Instance.swipeControl);
		options[OptionNames.helper] = new BoolPair(Profile.Instance.IngameHelper);

		musicCheckImageGO.SetActive(options[OptionNames.music].curValue);
		sfxCheckImageGO.SetActive(options[OptionNames.sound].curValue);
		helperToggle.isOn = options[OptionNames.helper].curValue;
		SetControlText(options[OptionNames.control].curValue);

		// Paired with OnPauseMute(false) at the end of CheckSave.
		SoundManager.Instance.OnPauseMute(true);
	}

	private void OnDisable()
	{
		CanvasManager.Instance.escapeDelegates.Remove(ShowHUD);
	}

	private void CheckSave()
	{
		helperToggle.onValueChanged.RemoveAllListeners();

		// analytics
		Dictionary<string, object> data = new Dictionary<string, object>();
		bool changed = false;
		foreach (KeyValuePair<OptionNames, BoolPair> p in options)
		{
			if (p.Value.IsChanged)
			{
				changed = true;
				// Keys are the enum names. Control reports "swipe"/"tap", the others "on"/"off".
				if (p.Key != OptionNames.control) data.Add(p.Key.ToString(), (p.Value.curValue ? "on" : "off"));
				else data.Add(p.Key.ToString(), (p.Value.curValue ? "swipe" : "tap"));
			}
		}
		if (activeCameraName != CameraManager.Instance.ActiveCameraName())
		{
			changed = true;
		}
		if(changed) SetupManager.Instance.SaveProfile();
		
		// The step methods have already applied the quality. Here it is only stored and reported,
		// for example as "high".
		if (startQuality != qualityLevel)
		{
			PlayerPrefs.SetInt("GraphicsQuality", (int) qualityLevel);
			PlayerPrefs.Save();
			data.Add("quality", qualityLevel.ToString().ToLower());
		}
		// No event is sent without changes or without an UpsightAdManager instance.
		if (data.Count > 0 && UpsightAdManager.Instance != null)
		{
			UpsightAdManager.Instance.RecordCustomEvent("feature.changed", data);
		}

		SoundManager.Instance.OnPauseMute(false);
	}


	#region QUALITY
	private void InitQuality()
	{
		// Uses the stored GraphicsQuality if present, otherwise the QualityManager estimate.
		qualityLevel = (QualityLevel) PlayerPrefs.GetInt("GraphicsQuality", (int) QualityManager.CalculateQualityLevel());
		startQuality = qualityLevel;
		SetQuallityText(startQuality);
	}
	private void SetQuallityText(QualityLevel qLevel)
	{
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
	public void NextCamera()
	{
		// The camera manager returns the new camera's name, which is shown as is.
		cameraText.text = CameraManager.Instance.StepRacingCamera();
	}

	public void PreviusCamera()
	{
		cameraText.text = CameraManager.Instance.StepDownRacingCamera();
	}
	
	/// <summary>
	/// Wraps VeryHigh round to Low and applies the level at once with false. CheckSave stores it
	/// later.
	/// </summary>
	public void NextQualityLevel()
	{
		qualityLevel++;
		if (qualityLevel > QualityLevel.VeryHigh)
		{
			qualityLevel = QualityLevel.Low;
		}
		SetQuallityText(qualityLevel);
		QualityManager.SetQuality(qualityLevel, false);
	}
	/// <summary>
	/// Wraps Low round to VeryHigh and applies it at once, like NextQualityLevel.
	/// </summary>
	public void PreQualityLevel()
	{
		qualityLevel--;
		if (qualityLevel < QualityLevel.Low)
		{
			qualityLevel = QualityLevel.VeryHigh;
		}
		SetQuallityText(qualityLevel);
		QualityManager.SetQuality(qualityLevel, false);
	}
	#endregion

	public void ShowDebugPanel()
	{
		CanvasManager.Instance.CreateDebugPanel();
	}

	/// <summary>
	/// Flips the entry and applies the volume (1 or 0), check image and mute immediately.
	/// </summary>
	public void ChangeMusicState()
	{
		bool state = !options[OptionNames.music].curValue;
		options[OptionNames.music].curValue = state;

		Profile.Instance.music_volume = state ? 1 : 0;
        musicCheckImageGO.SetActive(state);
        SoundManager.muteMusic(!state);
	}
	public void ChangeSoundState()
	{
		bool state = !options[OptionNames.sound].curValue;
		options[OptionNames.sound].curValue = state;

		Profile.Instance.effect_volume = state ? 1 : 0;
		sfxCheckImageGO.SetActive(state);
		SoundManager.muteSFX(!state);
	}

	public void OnHelperStateChanged(bool on)
	{
		Profile.Instance.IngameHelper = options[OptionNames.helper].curValue = on;
	}

	#region INPUT CONTROL METHOD
	/// <summary>
	/// Gestures.Instance may be missing, so it is tested. The profile and label change in either
	/// case.
	/// </summary>
	public void ControlMethod()
	{
		bool state = !options[OptionNames.control].curValue;
		Profile.Instance.swipeControl = state;

		options[OptionNames.control].curValue = state;
		SetControlText(state);

		if (Gestures.Instance)
		{
			Gestures.Instance.ChangeControl(state);
		}
	}
	private void SetControlText(bool isSwipe)
	{
		controlText.text = Localization.GetString(isSwipe ? "CONTROL::SWIPE" : "CONTROL::TAP");
		controlImage.sprite = isSwipe ? swipeSprite : tapSprite;
	}
	#endregion

	public void ShowHUD()
	{
		// CheckSave runs first, so the save and unmute happen before the HUD returns. Then the
		// game resumes, and an existing tutorial canvas is shown again.
		CheckSave();
		CanvasManager.Instance.CreateHUDCanvas();
		CanvasManager.Instance.DestroyPauseCanvas();
		GameLogic.PauseOrResumeButtonClicked();

		if (CanvasManager.Instance.IngameTutorialCanvas)
			CanvasManager.Instance.IngameTutorialCanvas.gameObject.SetActive(true);
	}

	public void BackToMenu()
	{
		// CheckSave runs only once the player confirms, so a cancel leaves the pause screen as it was.
		CanvasManager.Instance.CreatePopupCanvas("Popup::Title_26", "Popup::Message_29", "Button::Yes", ToMainMenu,
			CanvasManager.Instance.DestroyPopupCanvas, false, true, string.Empty, false);
	}

	/// <summary>
	/// Restores timeScale to 1 before loading. The menu is loaded through a RaceTrack whose
	/// PrefabName is "Main Menu", and the race is reported as given up.
	/// </summary>
	void ToMainMenu()
	{
		CheckSave();

		if (Objectives.Instance)
		{
			Objectives.Instance.ResetSingleRaceObjectives();
		}

		CanvasManager.Instance.DestroyPauseCanvas();
		Time.timeScale = 1f;
		CanvasManager.Instance.CreateLoadingCanvas(new RaceTrack { Length = 0f, PrefabName = "Main Menu", TrackLogoSprite = null, NameID = "ELBETIA Rush", TrackShapeSprite = null });
		GameMode.Instance.ReportGameOverAnalyticsEvent(GameMode.eGameOverReason.GivenUp);
	}
}
