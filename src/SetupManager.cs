/*
 * Runs the game's start-up flow as a persistent singleton: it spawns the shared service prefabs,
 * signs the player in as a guest or through the social login, loads the cloud profile, and makes
 * sure a configuration package is loaded before a scene is shown. When a scene loads before
 * sign-in, or the main menu loads, the scene's active root objects are hidden behind a setup
 * canvas while the asynchronous Firebase steps run as chained callbacks, and they are reactivated
 * only when the chain ends. Each failed sign-in, profile or config step shows an error panel whose
 * retry button reruns that step. The config package is cached on disk and reused while its MD5
 * hash matches the server's metadata, otherwise it is downloaded again. A server clock offset is
 * also kept and resynchronised when the local clock jumps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class SetupManager : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key under which the last successful sign-in mode is stored as an int, so the
    /// next launch can sign in again without the login panel.
    /// </summary>
    public const string connectionMode = "ConnectionMode";

    //Singleton instance
    private static SetupManager instance;

    public static SetupManager Instance => instance;


    private static double syncTime;
    /// <summary>
    /// Local time minus server time at the last successful sync, subtracted from the local clock to
    /// estimate server time.
    /// </summary>
    private static TimeSpan timeOffset;


    /// <summary>
    /// Example: if the sync saw local 12:00:10 and server 12:00:00, the offset is 10 s, so a later
    /// local reading of 12:05:10 yields 12:05:00. The value is meaningful only while
    /// IsServerTimeSynced is true.
    /// </summary>
    public static DateTime ServerTime => (DateTime.Now - timeOffset);


    private static bool timeSinced;

    public static bool IsServerTimeSynced => timeSinced;

    //Tempoerary root objects
    private List<GameObject> rootObjects = new List<GameObject>();


    [Header("Required Prefabs")]
    [SerializeField]
    private SocialManager socialManager;

    [SerializeField]
    private FirebaseManager firebaseManager;

    [SerializeField]
    private Profile profileManager;

    [SerializeField]
    private FacebookManager facebookManager;

    [SerializeField]
    private SponsoredEventManager eventManager;

    [SerializeField]
    private MusicManager musicManager;

    [SerializeField]
    private ShaderUnScaledTime shaderUnScaledTime;

    [Header("Config Datas")]
    [SerializeField]
    private string tuningAssetName;

    [SerializeField]
    private string tracksAssetName;

    [SerializeField]
    private string pilotsAssetName;

    [SerializeField]
    private string paintjobsAssetName;

    [SerializeField]
    private string dailyRewardsAssetName;

    [SerializeField]
    private string eventsAssetName;

    [SerializeField]
    private string configFile;


    /// <summary>
    /// Read from the config package's "Version" entry; the app's version code must be at least this
    /// value or the update panel is shown.
    /// </summary>
    private int configVersion;

    /// <summary>
    /// Set once the cloud profile has loaded, so a later return to the main menu goes straight to
    /// the config check.
    /// </summary>
    private bool profileLoaded;

    private bool configInited;

    [Header("UI Elements")]
    [SerializeField]
    private Camera setupCamera;

    [SerializeField]
    private Canvas setupCanvas;

    [SerializeField]
    private RectTransform loginPanel;

    [SerializeField]
    private RectTransform connectionPanel;

    [SerializeField]
    private RectTransform serverErrorPanel;

    [SerializeField]
    private RectTransform updatePanel;

    [SerializeField]
    private Image backGround;

    [SerializeField]
    private Text ConnectionError;

    [SerializeField,Space(20)]
    private Button guestButton;

    [SerializeField]
    private Button signInButton;

    [SerializeField]
    private Button retryButton;

    public Sprite lightToolbox;
    public Sprite meduimToolbox;
    public Sprite chevroleToolbox;
    public Sprite fordToolbox;
    public Sprite toyotaToolbox;
    public Sprite chevroleLogo;
    public Sprite fordLogo;
    public Sprite toyotaLogo;

    public Sprite chevroleLogoSilhoutte;
    public Sprite fordLogoSilhoutte;
    public Sprite toyotaLogoSilhoutte;

    private ConnectionMode signinmode = ConnectionMode.Undefined;

    private MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

    public bool IsConfigInitalised => configInited;

    public bool IsServerPanelActive => setupCanvas.gameObject.activeSelf;

    public delegate void OnRetryAction();

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        // The first instance becomes the singleton and survives scene loads; any later copy, for
        // example from reloading the scene it was placed in, is destroyed at once so the service
        // prefabs are spawned only once.
        if (instance == null)
        {
            instance = this;

            DontDestroyOnLoad(this);
            SceneManager.sceneLoaded += OnSceneLoaded;

            Instantiate(socialManager);
            Instantiate(firebaseManager);
            Instantiate(profileManager);
            Instantiate(facebookManager);
            Instantiate(eventManager);
            Instantiate(shaderUnScaledTime);
            Instantiate(musicManager);

            // Starts with no delay; on failure the coroutine reschedules itself.
            StartCoroutine(SyncServerTime(0.0f));

            InAppManager manager = InAppManager.Instance;


        }
        else DestroyImmediate(gameObject);
    }

    /// <summary>
    /// Toggles the FP.
    /// </summary>
    public void ToggleFPS()
    {
        // The first call adds the counter, which starts enabled; each later call flips its enabled
        // state.
        FPSCounter fpsCounter = gameObject.GetComponent<FPSCounter>();
        if (fpsCounter == null) fpsCounter = gameObject.AddComponent<FPSCounter>();
        else fpsCounter.enabled = !fpsCounter.enabled;
    }


    /// <summary>
    /// Raises the scene loaded event.
    /// </summary>
    /// <param name="scene">Scene.</param>
    /// <param name="mode">Mode.</param>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The scene at build index 0 is left alone; only later scenes go through setup.
        if (scene.buildIndex == 0) return;
        CollectActiveRootObjects(scene);

        // Firebase already initialised means the player signed in earlier in this session: the
        // main menu still needs the profile and config before it is revealed, while other scenes
        // are handed straight to CanvasManager without hiding.
        if (FirebaseManager.Instance.IsInitialised)
        {
            if (scene.name.Equals("Main Menu"))
            {
                SetActiveRootObjects(false);
                ShowPanel(ActivePanel.ConnectionPanel);

                if (profileLoaded) CheckAndDownloadConfig();
                else FirebaseManager.Instance.LoadProfile(success => OnProfileLoaded(success));
            }
            else CanvasManager.Instance.Init(scene.name);
        }
        else
        {
            SetActiveRootObjects(false);
            // Without a session, the stored mode decides: a saved Guest or Social mode signs in
            // automatically, and anything else, including the Undefined default, waits for the
            // player at the login panel.
            signinmode = (ConnectionMode)PlayerPrefs.GetInt(connectionMode, (int)ConnectionMode.Undefined);


            switch (signinmode)
            {
                case ConnectionMode.Guest: InitAsGuest(); break;
                case ConnectionMode.Social: InitWithSocial(); break;
                default: ShowPanel(ActivePanel.LoginPanel); break;
            }
        }
    }

    /// <summary>
    /// Inits as guest.
    /// </summary>
    private void InitAsGuest()
    {
        ShowPanel(ActivePanel.ConnectionPanel);
        // The guest account is tied to the device identifier, so reinstalling on the same device
        // reaches the same guest account, while the alias is random.
        string cID = "ANDROID_" + SystemInfo.deviceUniqueIdentifier;
        // Random.Range with ints excludes the upper bound, so the alias number lies between 10000
        // and 999999, for example "Guest48213".
        Profile.Instance.playerAlias = "Guest" + Random.Range(10000, 1000000).ToString();

        //Initialise the firebase with the guest credentials
        FirebaseManager.Instance.Init(ConnectionMode.Guest, cID, success =>
        {
            if (success)
            {
                // The mode is stored only after Firebase accepted the credentials, so a failed
                // first attempt does not make later launches skip the login panel.
                PlayerPrefs.SetInt(connectionMode, (int)ConnectionMode.Guest);
                FirebaseManager.Instance.LoadProfile(result => OnProfileLoaded(result));
            }
            else ShowServerErrorPanel(() => InitAsGuest());
        }, true);
    }

    /// <summary>
    /// Inits the with social.
    /// </summary>
    private void InitWithSocial(bool copyProfile = false)
    {
        ShowPanel(ActivePanel.ConnectionPanel);

        //Initialise the firebase with the social credentials if there is an internet connection
        SocialManager.Instance.Login(result =>
        {
            if (result.result)
            {
                // The account ID comes from the social login's user ID, and the social user name
                // replaces the alias.
                string cID = "ANDROID_PGS_" + result.userID;
                Profile.Instance.playerAlias = result.userName;

                FirebaseManager.Instance.Init(ConnectionMode.Social, cID, success =>
                        {
                            if (success)
                            {
                                PlayerPrefs.SetInt(connectionMode, (int)ConnectionMode.Social);
                                // With copyProfile set, the profile already in memory is saved
                                // under the new account instead of loading that account's stored
                                // profile.
                                if(!copyProfile)
                                    FirebaseManager.Instance.LoadProfile(profile => OnProfileLoaded(profile));
                                else FirebaseManager.Instance.SaveProfile(profile => OnProfileCopied(profile));
                            }
                            else ShowServerErrorPanel(() => InitWithSocial(copyProfile));
                        }, true);
            }
            else ShowServerErrorPanel(() => ShowPanel(ActivePanel.LoginPanel),result.error);
        });
    }



    /// <summary>
    /// Sets the the panel visibility and active panel
    /// </summary>
    /// <param name="panel">Panel.</param>
    public void ShowPanel(ActivePanel panel)
    {
        // None hides the whole setup UI, camera included, and returns the screen to the scene.
        if (panel == ActivePanel.None)
        {
            setupCamera.gameObject.SetActive(false);
            setupCanvas.gameObject.SetActive(false);
        }
        else
        {
            setupCanvas.gameObject.SetActive(true);

            // The setup camera is turned on only when the scene has no main camera to render the
            // canvas.
            if (Camera.main == null) setupCamera.gameObject.SetActive(true);

            // Exactly one of the four panels ends up active, so showing a panel always hides
            // whichever one was showing before.
            loginPanel.gameObject.SetActive(panel == ActivePanel.LoginPanel ? true : false);
            connectionPanel.gameObject.SetActive(panel == ActivePanel.ConnectionPanel ? true : false);
            serverErrorPanel.gameObject.SetActive(panel == ActivePanel.ServerErrorPanel ? true : false);
            updatePanel.gameObject.SetActive(panel == ActivePanel.UpdateNeeded ? true : false);
            // Every panel except the connection panel gets a 65% black backdrop; the connection
            // panel leaves the backdrop fully transparent.
            backGround.color = panel != ActivePanel.ConnectionPanel ? new Color(0, 0, 0, 0.65f) : new Color(0, 0, 0, 0.0f);
        }
    }

    /// <summary>
    /// Shows the server not available popup.
    /// </summary>
    /// <param name="action">Action.</param>
    public void ShowServerErrorPanel(OnRetryAction action, string message = null)
    {
        // A null message falls back to the generic connection text; the social login passes its
        // own error string here.
        ConnectionError.text = message != null ? message : "THERE IS AN ERROR WITH YOUR CONNECTION";

        // Old listeners are cleared so a press runs only the retry action of the latest failure,
        // never the actions of earlier ones.
        retryButton.onClick.RemoveAllListeners();
        retryButton.onClick.AddListener(() => action.Invoke());
        ShowPanel(ActivePanel.ServerErrorPanel);
    }

    /// <summary>
    /// Completes a social sign-in that kept the current profile; unlike OnProfileLoaded it does not
    /// reload the profile from storage, since the in-memory profile was just saved.
    /// </summary>
    private void OnProfileCopied(bool success)
    {
        if (success)
        {
            string activeScene = SceneManager.GetActiveScene().name;
            if (activeScene.Equals("Main Menu")) CheckAndDownloadConfig();
            else
            {
                SetActiveRootObjects(true);
                CanvasManager.Instance.Init(activeScene);
                ShowPanel(ActivePanel.None);
            }
        }
        else ShowServerErrorPanel(() =>
                    {
                        // The retry shows the connection panel again before repeating the save, so
                        // the error panel disappears while the request runs.
                        ShowPanel(ActivePanel.ConnectionPanel);
                        FirebaseManager.Instance.SaveProfile(saved => OnProfileCopied(saved));
                    });
    }

    /// <summary>
    /// Raises the profile loaded event.
    /// </summary>
    /// <param name="success">Success.</param>
    private void OnProfileLoaded(bool success)
    {
        if (success)
        {
            // Marked loaded before Profile.Load so later main-menu loads skip fetching the profile
            // again.
            profileLoaded = true;
            Profile.Instance.Load();

            string activeScene = SceneManager.GetActiveScene().name;
            // Only the main menu waits for the config check; any other scene is revealed
            // immediately.
            if (activeScene.Equals("Main Menu")) CheckAndDownloadConfig();
            else
            {
                SetActiveRootObjects(true);
                CanvasManager.Instance.Init(activeScene);
                ShowPanel(ActivePanel.None);
            }
        }
        else ShowServerErrorPanel(() =>
                    {
                        ShowPanel(ActivePanel.ConnectionPanel);
                        FirebaseManager.Instance.LoadProfile(loaded => OnProfileLoaded(loaded));
                    });

    }
    /// <summary>
    /// Returns the Base64 text of the file's MD5 digest, or null when the file does not exist; a
    /// null result never matches the remote hash, which forces a download.
    /// </summary>
    public string GetLocalAssetMd5Hash(string assetFile)
    {
        if (File.Exists(assetFile))
        {
            FileStream file = File.OpenRead(assetFile);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            string md5Hash = System.Convert.ToBase64String(md5.ComputeHash(file));
            file.Close();

            return md5Hash;
        }
        return null;
    }



    /// <summary>
    /// Downloads the config data if necessery.
    /// </summary>
    /// <param name="file">File.</param>
    private void DownloadConfig(string file)
    {
        //Download the configuration from the cloud
        FirebaseManager.Instance.DownloadAsset(new DownloadAssetItem()
        {
            assetLocalPath = null,
            assetName = file,
            assetPath = configPath
        }, null, result =>
        {
            // Any result other than Finished, as well as a package that fails to unpack, leads to
            // an error panel whose retry restarts from the metadata check.
            if (result.result == ResultState.Finished)
            {
                //decompress the data
                //init the tuning manager with the tuning data
                if (InitConfig(result.local_url))
                {
                    //Check version then initialise the environment if every assets are downloaded
                    //if the config version is higher than the program version then the user have to rebuild and 
                    //install the game again
                    if (GetVersionCode() >= configVersion)
                    {
                        SetActiveRootObjects(true);
                        // Unlike the cached-file path, this passes true to CanvasManager.Init
                        // after a fresh download.
                        CanvasManager.Instance.Init(SceneManager.GetActiveScene().name,true);
                        ShowPanel(ActivePanel.None);
                    }
                    else ShowPanel(ActivePanel.UpdateNeeded);
                }
                else ShowServerErrorPanel(() => CheckAndDownloadConfig());
            }
            else ShowServerErrorPanel(() => CheckAndDownloadConfig());
        });
    }

    public void OpenStore()
    {
        Application.OpenURL("https://store.example/app");
    }


    /// <summary>
    /// Gets the version code.
    /// </summary>
    /// <returns>The version code.</returns>
    public static int GetVersionCode()
    {
        return BundleVersionBindings.GetVersionCode();
    }

    /// <summary>
    /// Inits the config.
    /// </summary>
    /// <returns><c>true</c>, if config was inited, <c>false</c> otherwise.</returns>
    /// <param name="path">Path.</param>
    private bool InitConfig(string path)
    {
        //decompress the data
        Dictionary<string, byte[]> configEntries = Compress.DecompressToMemory(path);

        //init the tuning manager with the tuning data
        if (configEntries != null)
        {
           
            byte[] messageBuffer = null;

            CanvasManager.Instance.configMessage = configEntries.TryGetValue("Message", out messageBuffer) ? Encoding.UTF8.GetString(messageBuffer):null;

            // The version entry is read as a 4-byte integer in the platform's byte order, starting
            // at offset 0.
            configVersion = BitConverter.ToInt32(configEntries["Version"], 0);
            TuningManager.Instance.Setup(TunningManagerSetupType.tuning, System.Text.Encoding.UTF8.GetString(configEntries[tuningAssetName]));
            TuningManager.Instance.Setup(TunningManagerSetupType.dailyRewards, System.Text.Encoding.UTF8.GetString(configEntries[dailyRewardsAssetName]));
            TuningManager.Instance.Setup(TunningManagerSetupType.tracks, System.Text.Encoding.UTF8.GetString(configEntries[tracksAssetName]));
            TuningManager.Instance.Setup(TunningManagerSetupType.pilots, System.Text.Encoding.UTF8.GetString(configEntries[pilotsAssetName]));
            TuningManager.Instance.Setup(TunningManagerSetupType.paintjobs, System.Text.Encoding.UTF8.GetString(configEntries[paintjobsAssetName]));
            SponsoredEventManager.Instance.Setup(Encoding.UTF8.GetString(configEntries[eventsAssetName]));

            // Set only after every manager has been set up, so IsConfigInitalised never reports a
            // partly applied config.
            configInited = true;

            return true; 
        }
        return false;
    }

    /// <summary>
    /// Checks the and download config if necessery.
    /// </summary>
    private void CheckAndDownloadConfig()
    {
        ShowPanel(ActivePanel.ConnectionPanel);
        // The remote file name is the configured name with an "android_" prefix; the cached copy
        // uses the same name under the persistent data path.
        string cfg = "android_" + configFile;

        FirebaseManager.Instance.DownloadMeta(new DownloadItem()
        {
            assetName = cfg,
            assetPath = configPath
        }, result =>
        {
            if (result.result == ResultState.Finished)
            {
                //compare the remote and local md5Hash
                string localPath = Application.persistentDataPath + "/" + cfg;
                // The server metadata's "md5Hash" must use the same Base64 form that
                // GetLocalAssetMd5Hash produces, or the cache never matches and every start
                // downloads again.
                string remoteMd5Hash = (string)result.data["md5Hash"];
                string localMd5Hash = GetLocalAssetMd5Hash(localPath);

                //if they are the same then load the local file to the tuning manager
                if (localMd5Hash != null && localMd5Hash.Equals(remoteMd5Hash))
                {
                    if (InitConfig(localPath))
                    {
                        //Check the app version
                        if (GetVersionCode() >= configVersion)
                        {
                            SetActiveRootObjects(true);
                            CanvasManager.Instance.Init(SceneManager.GetActiveScene().name);
                            ShowPanel(ActivePanel.None);
                        }
                        else ShowPanel(ActivePanel.UpdateNeeded);
                    }
                    else ShowServerErrorPanel(() => CheckAndDownloadConfig());
                }
                else //else delete the old file and download the new version
                {
                    // The stale or missing cached file is removed before the download; File.Delete
                    // does nothing when the file does not exist.
                    File.Delete(localPath);
                    DownloadConfig(cfg);
                }
            }
            else ShowServerErrorPanel(() => CheckAndDownloadConfig());
        });
    }

    /// <summary>
    /// Saves the profile and checks version then continues initialisation
    /// </summary>
    public void SaveProfile()
    {
        // The connection panel stays up until the cloud save finishes, and a failed save offers a
        // retry of the whole method, including the local save.
        ShowPanel(ActivePanel.ConnectionPanel);
        //First save local datas
        Profile.Instance.Save();

        //Then try to save to cloud
        FirebaseManager.Instance.SaveProfile(success =>
        {
            if (success) ShowPanel(ActivePanel.None);
            else ShowServerErrorPanel(() => SaveProfile());
        });
    }

    /// <summary>
    /// Raises the guest button event.
    /// </summary>
    public void OnGuestButton()
    {
        InitAsGuest();
    }

    /// <summary>
    /// Raises the sign in button event.
    /// </summary>
    public void OnSignInButton()
    {
        InitWithSocial();
    }

    /// <summary>
    /// Saves the current profile and logout from the current connection
    /// </summary>
    public void ChangeConnectionMode(ConnectionMode mode,bool savePregress = false)
    {
        // The current profile is saved locally and to the cloud under the old account before
        // signing in with the new mode.
        signinmode = mode;
        Profile.Instance.Save();
        ShowPanel(ActivePanel.ConnectionPanel);
        FirebaseManager.Instance.SaveProfile(success =>
        {
            if (success)
            {
                switch (mode)
                {
                    case ConnectionMode.Guest:
                        InitAsGuest();
                        break;
                    // savePregress becomes copyProfile, so switching to the social login can carry
                    // the current progress to the new account; the guest path does not use it.
                    case ConnectionMode.Social: InitWithSocial(savePregress); break;
                }
            }
            else ShowServerErrorPanel(() => ChangeConnectionMode(mode, savePregress));
        });
    }

    /// <summary>
    /// Collects the avtive root objects && destroys the eventsystem and set the gameobjects inactive we 
    /// we dont have to destroy them - we might need the objects with serialized references - that can be destroyed on scene destroy
    /// Collected gameobjects have to be activated after the setup.
    /// </summary>
    /// <param name="scene">Scene.</param>
    private void CollectActiveRootObjects(Scene scene)
    {
        // The scene's root objects are written into the shared list, which is then filtered in
        // place.
        scene.GetRootGameObjects(rootObjects);

        GameObject eventSystem = FindObjectOfType<UnityEngine.EventSystems.EventSystem>().gameObject;

        for (int i = 0; i < rootObjects.Count; i++)
        {
            // Inactive roots are dropped so they are not switched on later, and the event system
            // is dropped so it stays active and the setup panels keep receiving input. The index
            // steps back after a removal because the next item shifts into the removed slot.
            if (!rootObjects[i].activeSelf || rootObjects[i] == eventSystem) rootObjects.RemoveAt(i--);
        }
    }


    /// <summary>
    /// Sets the active root objects.
    /// </summary>
    /// <param name="active">If set to <c>true</c> active.</param>
    private void SetActiveRootObjects(bool active)
    {
        for (int i = 0; i < rootObjects.Count; i++)
        {
            // Unity's bool conversion skips entries whose objects have been destroyed since they
            // were collected.
            if (rootObjects[i]) rootObjects[i].SetActive(active);
        }
    }

    /// <summary>
    /// Syncs the server time.
    /// </summary>
    private IEnumerator SyncServerTime(float wait)
    {
        Debug.Log("SyncServerTime");
        // Clearing the flag before the request stops Update from starting another sync while this
        // one is pending.
        timeSinced = false;
        if (wait > 0.0f) yield return new WaitForSecondsRealtime(wait);

        FirebaseManager.Instance.GetServerTime(delegate (TimeResult result)
        {
            if (result.success)
            {
                DateTime time = DateTime.Now;
                // Current wall-clock seconds minus seconds since start-up estimate when the app
                // started; Update recomputes this each frame to detect clock changes.
                syncTime = new TimeSpan(time.Ticks).TotalSeconds - Time.realtimeSinceStartup;
                timeOffset = time - result.time;
                timeSinced = true;
            }
            else StartCoroutine(SyncServerTime(5.0f));
        });

    }


    void Update()
    {
        if (timeSinced)
        {
            // If the estimated start moment drifts by more than 30 s, for example because the
            // player moved the device clock forward one minute, the offset is stale and a fresh
            // sync starts.
            if (Math.Abs(syncTime - (new TimeSpan(DateTime.Now.Ticks).TotalSeconds - Time.realtimeSinceStartup)) > 30.0)
            {
                StartCoroutine(SyncServerTime(0.0f));
            }
        }
    }

    /// <summary>
    /// Remote folder used both for the config metadata request and for the package download.
    /// </summary>
    public static string configPath = "config_files";
    static System.Action<LeaderboardEntry> aps;
    public void UpdateGlobalScore(float value)
    {
        // Posts the value to the global leaderboard path; the callback only logs when no entry
        // comes back.
        FirebaseManager.Instance.UpdateUserScore("Leaderboards/global", value,entry=>{if(entry == null){Debug.Log("szar update");} }, null);
    }
}
