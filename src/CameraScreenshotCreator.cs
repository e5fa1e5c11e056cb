/*
 * Saves a PNG when F12 is pressed by rendering each camera in camerasInOrder, in array order, into
 * one offscreen render texture of resWidth by resHeight instead of copying the screen. Start first
 * swaps slot 0 for the first scene camera with a TVCamera or Menu3DCaneraParams component. A
 * coroutine waits for end of frame, reads the texture back, writes it under
 * persistentDataPath/Screenshots and frees both textures, while isTakingScreenshot drops presses
 * made during a capture.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class CameraScreenshotCreator : MonoBehaviour {

    public Camera[] camerasInOrder;
    public int resWidth = 2550; 
    public int resHeight = 3300;
    private bool isTakingScreenshot = false;
	 
	void Start () {
        Camera[] allAvailableCameras = FindObjectsOfType<Camera>();

        // find the first camera we can move around
        for (int i = 0; i < allAvailableCameras.Length; i++)
        {
            if (allAvailableCameras[i].GetComponent<TVCamera>() != null || 
                allAvailableCameras[i].GetComponent<Menu3DCaneraParams>() != null)
            {
                // Slot 0 must already exist in the serialized array; if no camera matches, it
                // keeps its inspector value.
                camerasInOrder[0] = allAvailableCameras[i];
                break;
            }
        }
    }

    public static string ScreenShotName(int width, int height) {
        // A 2550 by 3300 capture ends in a timestamp to the second and 2550x3300.png, so two
        // captures in one second share a name and the later write replaces the earlier.
        return string.Format("{0}/Screenshots/Screenshot {1} {2}x{3}.png", 
                             Application.persistentDataPath,
                             System.DateTime.Now.ToString("yyyyMMddHHmmss"), width, height);
    }

    private void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.F12))
            TakeScreenshot ();
    }

    public void TakeScreenshot () {
        if (isTakingScreenshot) return;

        StartCoroutine (TakeScreenshotCoroutine ());
    }

    private IEnumerator TakeScreenshotCoroutine () {
        // Prevent another capture
        this.isTakingScreenshot = true;

        // Make sure rendering is done for the exact frame
        yield return new WaitForEndOfFrame ();

        // Capture the screenshot
        Texture2D screenShot = CaptureFromAllCamera ();

        SaveImage (screenShot);
        // The capture is full size, so it is released once saved.
        Destroy (screenShot);
        this.isTakingScreenshot = false;
    }

    private Texture2D CaptureFromAllCamera () {
        RenderTexture rt = new RenderTexture (resWidth, resHeight, 24);
        for (int i = 0; i < camerasInOrder.Length; i++) {
            // Each camera draws into rt only for its own Render call and is then pointed back at
            // the screen.
            camerasInOrder[i].targetTexture = rt;
            camerasInOrder[i].Render ();
            camerasInOrder[i].targetTexture = null;
        }

        // ReadPixels copies from the active render texture, so rt is made active for the read and
        // cleared right after.
        RenderTexture.active = rt;
        Texture2D screenShot = new Texture2D (resWidth, resHeight, TextureFormat.RGB24, false);
        screenShot.ReadPixels (new Rect (0, 0, resWidth, resHeight), 0, 0);
        RenderTexture.active = null;
        Destroy (rt);
        return screenShot;
    }

    private void SaveImage (Texture2D screenShot) {
        byte[] bytes = screenShot.EncodeToPNG ();

        string filename = ScreenShotName (resWidth, resHeight);
        Directory.CreateDirectory(string.Format("{0}/Screenshots/", Application.persistentDataPath));
        File.WriteAllBytes (filename, bytes);

        Debug.Log (string.Format ("Took screenshot to: {0}", filename));
    }
}
