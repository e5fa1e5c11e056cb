/*
 * Shows a loading screen for a race track and then loads that track's scene. Init fills in the
 * logo, name, length, a random hint and a random loading text, empties the progress bar and then
 * picks a load path. A scene in the build list is loaded directly; otherwise an asset bundle file
 * in persistent storage is opened, and if that file is absent it is downloaded first. Download
 * progress arrives through Report, and a failed download shows a connection panel whose retry
 * button starts the download again. The static loadedBundle carries an opened bundle over to the
 * next LoadScene run, which unloads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Implementing IProgress lets the canvas pass itself to the download as the receiver of progress
/// updates.
/// </summary>
public class LoadingCanvas : MonoBehaviour, IProgress<DownloadProgressState>
{
    [SerializeField]
    private Image LogoImage;

    [SerializeField]
    private Text trackName;

    [SerializeField]
    private Text length;

    [Header("Hints")]
    [SerializeField]
    private Text hint;

    [SerializeField]
    private string[] hints;

    [Header("Progress")]
    [SerializeField]
    private Text progressText;

    [SerializeField]
    private Transform progressTransform;

    [Header("Connection Panel")]
    [SerializeField]
    private GameObject connectionPanel;

    [SerializeField]
    private Button retryButton;

    [SerializeField]
    private Text loadingTextField;

    [SerializeField]
    private string[] loadingTexts;

    /// <summary>
    /// Static, so a bundle opened here outlives this canvas and the scene change; LoadScene
    /// releases it with Unload(false), which keeps objects already loaded from it.
    /// </summary>
    private static AssetBundle loadedBundle = null;

    public void Init(RaceTrack trackInfo, Transform parent)
    {
        transform.SetParent(parent);

        if (trackInfo.TrackShapeSprite != null)
        {
            LogoImage.sprite = trackInfo.TrackShapeSprite;
        }
        else
        {
            LogoImage.enabled = false;
        }

        trackName.text = trackInfo.NameID;
        // A length of 0 counts as unknown and leaves the field blank; 2.5 shows as "2.50mi".
        length.text = trackInfo.Length != 0f ? string.Format("{0:0.00}mi", trackInfo.Length) : string.Empty;

        if (hints.Length > 0)
        {
            // The integer Random.Range excludes its upper bound, so index is 0 to Length-1; the
            // same index builds the localization key, e.g. 3 gives "hint_3".
            int index = UnityEngine.Random.Range(0, hints.Length);
            Localization.SetString(hint, hints[index], "hint_" + index.ToString());
        }

        if (loadingTexts.Length > 0)
        {
            int index = UnityEngine.Random.Range(0, loadingTexts.Length);
            Localization.SetString(loadingTextField, loadingTexts[index], "loadingtext_" + index.ToString());
        }

        connectionPanel.SetActive(false);
        // An x scale of 0 empties the bar; Report and the load coroutines later scale x towards 1.
        progressTransform.localScale = new Vector3(0, 1, 1);

        LoadingScene(trackInfo);
    }

    private void LoadingScene(RaceTrack trackInfo)
    {
        CanvasManager.Instance.EnableGuiTutorialCanvas(false);

        // GetBuildIndexByScenePath returns -1 for a scene that is not in the build list, so a
        // negative index means the track comes from a bundle.
        int sceneIndex = SceneUtility.GetBuildIndexByScenePath(trackInfo.PrefabName);

        if (sceneIndex >= 0)
        {
            StartCoroutine(LoadScene(sceneIndex));
        }
        else
        {
            // The bundle file name is the lowercased prefab name plus ".dat", e.g. "Desert" gives
            // "desert.dat"; the same name is passed to the download as the asset name.
            string asset_name_ = trackInfo.PrefabName.ToLower() + ".dat";
            string path_ = Application.persistentDataPath + "/" + asset_name_;
            if (File.Exists(path_))
            {
                StartCoroutine(LoadSceneFromAsset(path_, asset_name_));
            }
            else
            {
                DownloadingSceneAndroid(path_, asset_name_);
            }
        }
    }

    public void Report(DownloadProgressState value)
    {
        // Bytes become megabytes by dividing by 1048576 (1024 * 1024): 5242880 of 10485760 bytes
        // shows "5.0MB / 10.0MB" and sets the bar to half width.
        float currentProgressMB = (float)value.bytesTransferred / 1048576.0f;
        float totalSizeMb = (float)value.totalByteCount / 1048576.0f;

        progressText.text = string.Format("Downloading {0:N1}MB / {1:N1}MB", currentProgressMB, totalSizeMb);
        progressTransform.localScale = new Vector3(currentProgressMB / totalSizeMb, 1, 1);
    }

    /// <summary>
    /// While the canvas is enabled this empty method sits in CanvasManager's escapeDelegates;
    /// OnDisable removes the same method, so each add has a matching remove.
    /// </summary>
    void DoNothing()
    {
    }

    void OnEnable()
    {
        CanvasManager.Instance.escapeDelegates.Add(DoNothing);
    }

    void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(DoNothing);
    }

    private void DownloadingSceneAndroid(string path, string sceneName)
    {
        progressText.text = "Prepare for download";

        // Tracks are always requested from the "tracks/Android" folder, whatever the platform.
        string assetPath_ = "tracks/" + "Android";

        DownloadAssetItem di_ = new DownloadAssetItem
        {
            assetLocalPath = null,
            assetName = sceneName,
            assetPath = assetPath_
        };

        FirebaseManager.Instance.DownloadAsset(di_, this, (result) =>
        {
            if (result.result == ResultState.Finished)
            {
                StartCoroutine(LoadSceneFromAsset(path, sceneName));
            }
            else
            {
                // Existing listeners are removed first, so repeated failures leave just one retry
                // handler on the button.
                retryButton.onClick.RemoveAllListeners();
                retryButton.onClick.AddListener(() =>
                {
                    connectionPanel.SetActive(false);
                    DownloadingSceneAndroid(path, sceneName);
                });
                connectionPanel.SetActive(true);
            }
        });
    }

    IEnumerator LoadSceneFromAsset(string path, string sceneName)
    {
        // LoadFromFile returns null when the file cannot be opened as a bundle.
        loadedBundle = AssetBundle.LoadFromFile(path);

        if (loadedBundle != null)
        {
            AsyncOperation sceneRequest = SceneManager.LoadSceneAsync(loadedBundle.GetAllScenePaths()[0]);
            // With activation held back, Unity stops progress at 0.9, so the loop below waits for
            // exactly that value.
            sceneRequest.allowSceneActivation = false;
            
            while (sceneRequest.progress != 0.9f)
            {
                progressText.text = "mod by downloads.example";
                progressTransform.localScale = new Vector3(sceneRequest.progress, 1, 1);
                yield return null;
            }
            progressText.text = "mod by downloads.example";
            progressTransform.localScale = new Vector3(sceneRequest.progress, 1, 1);
            // One more frame lets the bar draw its final value before the scene switches.
            yield return null;

            sceneRequest.allowSceneActivation = true;
        }
        else
        {
            // The unreadable file is deleted so the next attempt downloads a fresh copy instead of
            // reopening the same file.
            File.Delete(path);
            DownloadingSceneAndroid(path, sceneName);
        }
    }

    private IEnumerator LoadScene(int index)
    {
        AsyncOperation sceneRequest = SceneManager.LoadSceneAsync(index);
        sceneRequest.allowSceneActivation = false;

        while (sceneRequest.progress != 0.9f)
        {
            progressText.text = "mod by downloads.example";
            progressTransform.localScale = new Vector3(sceneRequest.progress, 1, 1);
            yield return null;
        }
        progressText.text = "mod by downloads.example";
        progressTransform.localScale = new Vector3(sceneRequest.progress, 1, 1);
        yield return null;

        // A bundle left over from an earlier asset load is released before the new scene
        // activates.
        if (loadedBundle != null)
        {
            loadedBundle.Unload(false);
            loadedBundle = null;
        }

        sceneRequest.allowSceneActivation = true;
    }

    public void OnCancel()
    {
        connectionPanel.SetActive(false);

        // Cancelling goes back to the "Main Menu" scene through the same held-activation loader.
        int sceneIndex = SceneUtility.GetBuildIndexByScenePath("Main Menu");
        StartCoroutine(LoadScene(sceneIndex));
    }
}
