/*
 * Picks and applies a graphics quality level from the GPU name that SystemInfo reports.
 * CalculateQualityLevel maps vendor and model substrings to Low, Medium or High. SetQuality pushes
 * the chosen level into QualitySettings, toggles bloom and the FANCY_ON shader keyword, and may
 * halve the screen resolution. The screen size is read once into static fields, so every
 * resolution change is measured against the size seen when the class was first used.
 * CheckPostProcess and IsSlowDevice run separate name, core-count and memory tests, and log the
 * reason for each match.
 */
using UnityEngine;

public class QualityManager {

	private const int disableFancyShadersBelow = 1;
	private const int disablePostProcessBelow = 1;
	/// <summary>
	/// Captured at type initialization, before any SetResolution call, so halving in SetQuality
	/// starts from the native size each time and the full-resolution branch can restore it.
	/// </summary>
	private static int screenWidth = Screen.width;
	private static int screenHeight = Screen.height;

	static bool postProcess = true;

	/// <summary>
	/// Returns true at the first rule that matches; vendor names are lowercased on both sides, so
	/// their matches ignore case.
	/// </summary>
	static bool IsSlowDevice() {
		if (SystemInfo.graphicsDeviceName.ToLower().Contains("Mali".ToLower()) ) {
			if (SystemInfo.graphicsDeviceName.Contains ("400") || SystemInfo.graphicsDeviceName.ToLower().Contains("T604".ToLower())) {
				Logger.LogWarning("Rossz a grafika mert: SystemInfo.graphicsDeviceName:" + SystemInfo.graphicsDeviceName);
				return true;
			}
		} 
		if (SystemInfo.graphicsDeviceName.ToLower().Contains("Vivante".ToLower()) && SystemInfo.graphicsDeviceName.Contains ("1000") ) {
			Logger.LogWarning("Rossz a grafika mert: SystemInfo.graphicsDeviceName:" + SystemInfo.graphicsDeviceName);
			return true;
		} 

		if (SystemInfo.graphicsDeviceName.ToLower().Contains("ULP".ToLower()) && SystemInfo.graphicsDeviceName.ToLower().Contains("GeForce".ToLower()) ) {
			Logger.LogWarning("Rossz a grafika mert: SystemInfo.graphicsDeviceName:" + SystemInfo.graphicsDeviceName);
			return true;
		} 
		
		if (SystemInfo.graphicsDeviceName.ToLower().Contains("ES 2.0".ToLower()) ) {
			Logger.LogWarning("Rossz a grafika mert: SystemInfo.graphicsDeviceName:" + SystemInfo.graphicsDeviceName);
			return true;
		} 
		
		if (SystemInfo.graphicsDeviceName.ToLower().Contains("Adreno".ToLower()) ){
			if (SystemInfo.graphicsDeviceName.Contains ("220") || SystemInfo.graphicsDeviceName.Contains ("225")
			    || SystemInfo.graphicsDeviceName.Contains("305") || SystemInfo.graphicsDeviceName.Contains ("302")) {
				Logger.LogWarning("Rossz a grafika mert: SystemInfo.graphicsDeviceName:" + SystemInfo.graphicsDeviceName);
				return true;
			}
		}
		// These hardware limits apply only when no GPU name rule matched: fewer than four cores or
		// under 1000 MB of system memory counts as slow.
		if( SystemInfo.processorCount < 4) {
			Logger.LogWarning("Rossz a grafika mert: SystemInfo.processorCount:" + SystemInfo.processorCount);
			return true;
		}
		if( SystemInfo.systemMemorySize < 1000) {
			Logger.LogWarning("Rossz a grafika mert: SystemInfo.systemMemorySize:" + SystemInfo.systemMemorySize);
			return true;
		}
		return false;
	}

	public static void CheckPostProcess () {
		postProcess = true;
		// Only the first character of the full name is compared with '3', separately from the
		// Adreno test; postProcess is reset to true before each check.
		if (SystemInfo.graphicsDeviceName.ToLower().Contains("Adreno".ToLower()) 
			&& SystemInfo.graphicsDeviceName[0] == '3') {
			Logger.LogWarning("Nincs postProcess mert: SystemInfo.graphicsDeviceName:" + SystemInfo.graphicsDeviceName);
			postProcess = false;
			return;
		}
	}

	public static QualityLevel CalculateQualityLevel() {
		return CalculateQualityLevelAndroid();
	}

	static QualityLevel CalculateQualityLevelAndroid() {
		string deviceName = SystemInfo.graphicsDeviceName.ToLower();
		if(deviceName.Contains("adreno")) {
			//Adreno
			var models = "";
			// Every digit in the name is concatenated, e.g. "adreno (tm) 530" gives "530"; a name
			// with no digits makes int.Parse throw.
			for(int i = 0; i < deviceName.Length; i++) {
				if(char.IsDigit(deviceName[i])) {
					models += deviceName[i];
				}
			}
			int model = int.Parse(models);
			// Example thresholds: 306 is Low, 330 and 505 are Medium, 418 and 506 are High.
			if(model < 320) {
				return QualityLevel.Low;
			} else if(model < 418 || model == 505 || model == 510) {
				return QualityLevel.Medium;
			} else {
				return QualityLevel.High;
			}			
		} else if(deviceName.Contains("powervr")) {
			//PowerVR
			if(deviceName.Contains("rogue")) {
				if(deviceName.Contains("hood")) {
					return QualityLevel.High;
				} else {
					return QualityLevel.Medium;
				}
			} else {
				return QualityLevel.Low;
			}
		} else if(deviceName.Contains("mali")) {
			//Mali
			if(deviceName.Contains("t760") || deviceName.Contains("t860") || deviceName.Contains("t880")
				|| deviceName.Contains("g71") || deviceName.Contains("g72")) {
				return QualityLevel.High;
			} else if(deviceName.Contains("t604") || deviceName.Contains("t658") || deviceName.Contains("t622")
				|| deviceName.Contains("t624") || deviceName.Contains("t628") || deviceName.Contains("t678")
				|| deviceName.Contains("t720")) {
				return QualityLevel.Medium;
			} else {
				return QualityLevel.Low;
			}
		} else {
			//Others
			return QualityLevel.Low;
		}
	}

	public static void SetQuality(QualityLevel level, bool forceFullres = false) {

		// The enum's numeric value is used directly as the QualitySettings index, so its order
		// must match the project's quality levels.
		QualitySettings.SetQualityLevel((int)level);
		Debug.Log("Quality Level: " + QualitySettings.GetQualityLevel());

		if (level == QualityLevel.Low) {
			Bloom.EnableBloom = false;
			Shader.DisableKeyword("FANCY_ON");
		}else{
			Bloom.EnableBloom = true;
			Shader.EnableKeyword("FANCY_ON");
		}

		// Below VeryHigh, without forceFullres, a screen with either side of at least 1920 is
		// halved, e.g. 2560x1440 becomes 1280x720; smaller screens are left untouched.
		if(level < QualityLevel.VeryHigh && !forceFullres) {
			if(screenHeight >= 1920 || screenWidth >= 1920) {
				Screen.SetResolution(screenWidth / 2, screenHeight / 2, true);
			}
		} else {
			Screen.SetResolution(screenWidth, screenHeight, true);
		}
	}
}
