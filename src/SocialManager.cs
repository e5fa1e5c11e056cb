/*
 * Provides one persistent object for platform social features. It activates Google Play Games at
 * startup, wraps Social.localUser authentication and tracks achievement progress, saved and loaded
 * through ProtectedPlayerPrefs under each achievement's name. It also schedules Android local
 * notifications when the app pauses or quits, converting timers from Profile, TuningManager and
 * SponsoredEventManager into seconds. Screenshot capture and sharing share screenShotPath, so
 * ShareScreenShot sends whatever file the most recent capture path names.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Prime31;
using Protection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SocialManager : MonoBehaviour
{
    /// <summary>
    /// Declared for login listeners; Login itself reports through the Action passed to it.
    /// </summary>
    public delegate void OnLoginFinish(bool success, string userName, string tokenID);
    public OnLoginFinish loginFinishDelegate;

    #region Singleton
    static SocialManager instance;
    public static SocialManager Instance
    {
        get
        {
            return instance;
        }
    }

    #endregion

    /// <summary>
    /// Assigned in the inspector and used by AchievementSetActualStep and the save/load pair.
    /// Lookups stop at the first name match, so names should be unique.
    /// </summary>
    public Achievement[] achievements;

    [Space(20.0f)]
    public AnimationCurve animationCurve;

    string title = "ELBETIA Rush";
    string subtitle = string.Empty;
    string shortTitle = string.Empty;

    /// <summary>
    /// Delay handed to SetNotification, reused for each notification kind in turn.
    /// </summary>
    long activationTime;
    /// <summary>
    /// One slot per crate tier (low, medium, heavy); long.MaxValue marks a tier that should not
    /// trigger.
    /// </summary>
    long[] activationTimeTemp = new long[3];

    /// <summary>
    /// Non-null while an authentication is in flight; it is the guard that makes overlapping Login
    /// calls be ignored.
    /// </summary>
    Action<SocialLoginResult> socialLoginAction = null;

    void Awake()
    {
        if (!instance)
        {
            instance = this;
            DontDestroyOnLoad(instance);
        }
        else
        {
            // Destroys only this component, not its GameObject, and returns before the Play Games
            // setup so that setup runs once.
            DestroyImmediate(this);
            return;
        }

        // Default client configuration; it is registered with InitializeInstance before Activate
        // makes Play Games the Social platform.
        PlayGamesClientConfiguration config = new

        PlayGamesClientConfiguration.Builder()
                                    .Build();

        PlayGamesPlatform.InitializeInstance(config);

        // recommended for debugging:
        PlayGamesPlatform.DebugLogEnabled = true;

        // Activate the Google Play Games platform

        PlayGamesPlatform.Activate();
    }

    /// <summary>
    /// Clears scheduled notifications, then, when activate is true, schedules one per enabled kind
    /// with request codes 1 crate, 2 energy, 3 activities and 4 event. Pausing schedules and
    /// resuming only clears, so reminders exist only while the app is in the background or closed.
    /// </summary>
    void NewNotification(bool activate = true)
    {
        Profile profile = Profile.Instance;

        // Without a profile, nothing is cancelled or scheduled.
        if (profile == null)
            return;

        EtceteraAndroid.cancelAllNotifications();

        // These per-code cancels follow cancelAllNotifications and target the same request codes
        // SetNotification assigns.
        if (profile.localNotificationCrate)
            EtceteraAndroid.cancelNotification(1);

        if (profile.localNotificationSunoco)
            EtceteraAndroid.cancelNotification(2);

        if (profile.localNotificationActivities)
            EtceteraAndroid.cancelNotification(3);

        if (profile.localNotificationEvent)
            EtceteraAndroid.cancelNotification(4);

        if (activate)
        {
            if (Profile.Instance.localNotificationCrate)
            {
                TuningManager tm = TuningManager.Instance;

                if (!tm.lowCrate.CrateAvailable && !tm.lowCrate.crateEmpty)
                {
                    // Ticks divided by TicksPerSecond gives whole seconds; zero or negative means
                    // no wait remains and is treated like an unavailable tier.
                    activationTimeTemp[0] = tm.lowCrate.crateTime.Ticks / TimeSpan.TicksPerSecond;
                    if (activationTimeTemp[0] <= 0)
                        activationTimeTemp[0] = long.MaxValue;
                }
                else
                    activationTimeTemp[0] = long.MaxValue;

                if (!tm.mediumCrate.CrateAvailable && !tm.mediumCrate.crateEmpty)
                {
                    activationTimeTemp[1] = tm.mediumCrate.crateTime.Ticks / TimeSpan.TicksPerSecond;
                    if (activationTimeTemp[1] <= 0)
                        activationTimeTemp[1] = long.MaxValue;
                }
                else
                    activationTimeTemp[1] = long.MaxValue;

                if (!tm.heavyCrate.CrateAvailable && !tm.heavyCrate.crateEmpty)
                {
                    activationTimeTemp[2] = tm.heavyCrate.crateTime.Ticks / TimeSpan.TicksPerSecond;
                    if (activationTimeTemp[2] <= 0)
                        activationTimeTemp[2] = long.MaxValue;
                }
                else
                    activationTimeTemp[2] = long.MaxValue;

                // The earliest pending crate wins; for example, 300, MaxValue and 120 give 120
                // seconds. If all three are MaxValue, nothing is scheduled.
                activationTime = activationTimeTemp.Min();

                if (activationTime < long.MaxValue)
                {
                    subtitle = "Crate is ready to be opened!";
                    SetNotification(activationTime, subtitle, 1);
                }
            }

            if (Profile.Instance.localNotificationSunoco)
            {
                // Number of charges still missing before the tank is full.
                int missingCharges = Profile.Energy.ChargeLimit - Profile.Energy.Charge;

                // The delay is the next charge plus one step per further charge. For example, 3
                // missing, next charge in 200 s and a step whose Minutes is 10 give 200 + 2 × 600
                // = 1400 s. Only the Minutes value of ChargeTimeStep is used.
                if (missingCharges == 1)
                    activationTime = Profile.Energy.NextChargeTime.Ticks / TimeSpan.TicksPerSecond;
                else if (missingCharges > 1)
                    activationTime = (Profile.Energy.NextChargeTime.Ticks + TimeSpan.FromMinutes((missingCharges - 1) * Profile.Energy.ChargeTimeStep.Minutes).Ticks) / TimeSpan.TicksPerSecond;
                else
                    activationTime = 0;

                // A full tank gives 0, which skips this notification.
                if (activationTime > 0)
                {
                    subtitle = "Tank is full! Come and race!";
                    SetNotification(activationTime, subtitle, 2);
                }
            }

            if (Profile.Instance.localNotificationActivities)
            {
                // Seconds until dailyCounter elapses; no notification is set when the value is
                // zero or negative.
                activationTime = Profile.Instance.dailyCounter.Ticks / TimeSpan.TicksPerSecond;
                if (activationTime > 0)
                {
                    subtitle = "New activities are available. Complete them for fine rewards!";
                    SetNotification(activationTime, subtitle, 3);
                }
            }

            // Considered only when an event exists after eventIndex.
            if (Profile.Instance.localNotificationEvent && SponsoredEventManager.Instance.eventIndex + 1 <= SponsoredEventManager.Instance.Events.Count - 1)
            {
                // The delay is that event's start minus server time, and it is scheduled only if
                // positive.
                if (SponsoredEventManager.Instance.Events[SponsoredEventManager.Instance.eventIndex + 1].Start.Subtract(SetupManager.ServerTime).Ticks > 0)
                {
                    activationTime = SponsoredEventManager.Instance.Events[SponsoredEventManager.Instance.eventIndex + 1].Start.Subtract(SetupManager.ServerTime).Ticks / TimeSpan.TicksPerSecond;
                    {
                        subtitle = string.Format("Come and be the champion in the new {0} event!", SponsoredEventManager.Instance.Events[SponsoredEventManager.Instance.eventIndex + 1].Name);
                        SetNotification(activationTime, subtitle, 4);
                    }
                }
            }
        }
    }

    void OnApplicationPause(bool isPause)
    {
        if (isPause)
            NewNotification();
        else
            NewNotification(false);
    }

    void OnApplicationQuit()
    {
        NewNotification();
    }

    /// <summary>
    /// requestCode ties the scheduled notification to notifIndex, the number NewNotification
    /// cancels by. title and shortTitle are shared by every kind.
    /// </summary>
    void SetNotification(long activationTime, string subtitle, int notifIndex)
    {
        var config = new AndroidNotificationConfiguration(activationTime, title, subtitle, shortTitle)
        {
            requestCode = notifIndex, color = 5, vibrate = true,
            largeIcon = "largeicon", smallIcon = "smallicon"
        };
        EtceteraAndroid.scheduleNotification(config);
    }

    /// <summary>
    /// Runs one authentication at a time: a call made while one is pending is ignored and its
    /// action is never invoked. The stored action is cleared after it is called so the next Login
    /// can start.
    /// </summary>
    public void Login(Action<SocialLoginResult> loginAction)
    {
        if (socialLoginAction == null)
        {
            socialLoginAction = loginAction;
            Social.localUser.Authenticate((success, error) =>
            {
                SocialLoginResult result = new SocialLoginResult();
                result.result = success;
                result.error = error;
                if (success)
                {
                    // Name and ID are filled only on success; on failure the result carries the
                    // error text instead.
                    result.userName = Social.localUser.userName;
                    result.userID = Social.localUser.id;
                }
                socialLoginAction(result);
                socialLoginAction = null;
            });
        }
    }

    /// <summary>
    /// Adds step to the first achievement with this name, clamped to 0..maxSteps; for example, 2 +
    /// 3 with max 4 gives 4. Reaching the maximum increments shouldNotifyAchievement and shows the
    /// completion popup once, because completed achievements are skipped on later calls.
    /// </summary>
    public void AchievementSetActualStep(string name, int step)
    {
        for (int i = 0; i < achievements.Length; i++)
        {
            if (achievements[i].Name == name)
            {
                if (achievements[i].actualSteps < achievements[i].maxSteps)
                {
                    achievements[i].actualSteps = Mathf.Clamp(achievements[i].actualSteps + step, 0, achievements[i].maxSteps);
                    if (achievements[i].actualSteps == achievements[i].maxSteps)
                    {
                        Profile.Instance.shouldNotifyAchievement++;
                        FloatingNotificationCanvas.Instance.ShowAchiCompleted(achievements[i]);
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Adds the reward as gold through Profile.
    /// </summary>
    public void CollectReward(int reward)
    {
        Profile.Instance.AddGold(reward, true);
    }

    /// <summary>
    /// Stores each achievement's actual steps under Achievement_ followed by its name.
    /// </summary>
    public void SaveAchievementState()
    {
        for (int i = 0; i < achievements.Length; i++)
        {
            ProtectedPlayerPrefs.SetInt("Achievement_" + achievements[i].Name, achievements[i].actualSteps);
        }
    }

    /// <summary>
    /// Missing keys load as 0; a stored value above maxSteps marks the reward as already collected.
    /// </summary>
    public void LoadAchievementState()
    {
        for (int i = 0; i < achievements.Length; i++)
        {
            achievements[i].actualSteps = ProtectedPlayerPrefs.GetInt("Achievement_" + achievements[i].Name, 0);
            if (achievements[i].actualSteps > achievements[i].maxSteps)
                achievements[i].rewardCollected = true;
        }
    }

    public bool IsLoggedIn()
    {
        return Social.localUser.authenticated;
    }

    #region Screen Shot & Share
    string screenShotPath = string.Empty;

    /// <summary>
    /// Uses a Time.time based file name so repeated captures get distinct files; the capture is
    /// written after the frame renders, not by the time this returns.
    /// </summary>
    public void TakeScreenShotImmediately()
    {
        screenShotPath = string.Empty;

        screenShotPath = Application.persistentDataPath + "/ELBETIA" + Time.time + ".png";

        ScreenCapture.CaptureScreenshot(screenShotPath);
    }

    public void CaptureScreenshot(Action<bool> result)
    {
        StartCoroutine(CaptureScreenshotRoutine(result));
    }

    /// <summary>
    /// Waiting for end of frame lets ReadPixels copy the finished frame. The PNG is then written
    /// synchronously to a fixed name, overwriting any previous one, before result(true) fires.
    /// </summary>
    IEnumerator CaptureScreenshotRoutine(Action<bool> result)
    {
        yield return new WaitForEndOfFrame();

        screenShotPath = Application.persistentDataPath + "/elbetiaApplicationScreenShot.png";

        Texture2D screenImage = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        screenImage.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenImage.Apply();
        //Encode to a PNG
        byte[] imageBytes = screenImage.EncodeToPNG();
        // The texture is full screen, so it is released once encoded.
        Destroy(screenImage);
        //Write out the PNG
        File.WriteAllBytes(screenShotPath, imageBytes);

        if (result != null)
            result(true);
    }

    Action<bool> screenShotDone;

    /// <summary>
    /// Deleting the old file first lets WaitForScreenShot detect the new one; without it, the wait
    /// would end at once on the stale image.
    /// </summary>
    public void TakeScreenShot(Action<bool> result)
    {
        screenShotDone = result;

        screenShotPath = string.Empty;

        screenShotPath = Application.persistentDataPath + "/elbetiaApplicationScreenShot.png";

        if (File.Exists(screenShotPath))
            File.Delete(screenShotPath);

        StartCoroutine(WaitForScreenShot(screenShotPath));

        // The capture gets a relative name while the poll watches the persistentDataPath location;
        // completion depends on the two naming the same file.
        ScreenCapture.CaptureScreenshot("elbetiaApplicationScreenShot.png");
    }

    /// <summary>
    /// Polls once per frame with no timeout until the file exists, then calls the stored callback.
    /// </summary>
    IEnumerator WaitForScreenShot(string screenShotPath)
    {
        while (!File.Exists(screenShotPath))
        {
            yield return null;
        }

        screenShotDone(true);
    }

    /// <summary>
    /// The fixed title is passed as shareText and the subject is left empty; if screenShotPath is
    /// empty, no image is attached.
    /// </summary>
    public void ShareScreenShot()
    {
        string subject = "ELBETIA Rush";

        ShareAndroid(subject, screenShotPath, string.Empty, true, "Having fun in ELBETIA Rush");
    }

    /// <summary>
    /// Builds an ACTION_SEND intent typed image/png with subject and text, optionally attaches the
    /// image as a content URI, and starts it directly or through a chooser. The using blocks
    /// dispose the Java references created here.
    /// </summary>
    public void ShareAndroid(string shareText, string imagePath, string subject, bool chooser, string chooserText)
    {
        using (AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using (AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent"))
                {
                    using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent"))
                    {
                        // Each call result sits in an empty using block only so the returned
                        // intent reference is disposed.
                        using (intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"))) { }
                        using (intentObject.Call<AndroidJavaObject>("setType", "image/png")) { }
                        using (intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject)) { }

                        using (intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText)) { }

                        if (!string.IsNullOrEmpty(imagePath))
                        {
                            using (AndroidJavaClass fileProviderClass = new AndroidJavaClass("android.support.v4.content.FileProvider"))
                            {
                                using (AndroidJavaObject context = unityActivity.Call<AndroidJavaObject>("getApplicationContext"))
                                {
                                    using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
                                    {
                                        string packageName = context.Call<string>("getPackageName");
                                        // The authority must match a FileProvider declared under
                                        // this name in the app manifest, or getUriForFile throws.
                                        string authority = packageName + ".provider"; // package name + ".provider";
                                        string pathStr = imagePath; //path to file
                                        AndroidJavaObject imageFile = new AndroidJavaObject("java.io.File", pathStr);
                                        AndroidJavaObject uriObject = fileProviderClass.CallStatic<AndroidJavaObject>("getUriForFile", context, authority, imageFile);
                                        // Read permission on the URI lets the receiving app open a
                                        // file it does not own.
                                        int flags = intentObject.GetStatic<int>("FLAG_GRANT_READ_URI_PERMISSION");
                                        intentObject.Call<AndroidJavaObject>("addFlags", flags);

                                        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
                                    }
                                }
                            }
                        }

                        // The chooser wraps the intent and uses chooserText as its title.
                        if (chooser)
                        {
                            AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, chooserText);
                            unityActivity.Call("startActivity", jChooser);
                        }
                        else
                        {
                            unityActivity.Call("startActivity", intentObject);
                        }
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Looks up the installed Google Play services package through the package manager and reads
    /// its versionCode into a local.
    /// </summary>
    void AndroidPlayServicesVersion()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"); AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject androidPackageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", "com.google.android.gms", 0); int versionCode = androidPackageInfo.Get<int>("versionCode");
    }
}
