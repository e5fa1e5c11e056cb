/*
 * Tints UI images with a driver color from TuningManager, picked by color type. Every enabled
 * instance sits in the static ColoredImages list, so Refresh recolors them all at once. Each
 * instance also recolors itself when it is enabled and when OwnDriverId changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum ColorTypes
{
    BaseColor,
    ExtraColor,
    BackGroundColor
}

[RequireComponent(typeof(Image))]
public class GuiColorer : MonoBehaviour
{
    public ColorTypes usedColorType;
    public bool setShader_ColorMulti;

    private Color colorGui;
    private Image image;

    public static List<GuiColorer> ColoredImages = new List<GuiColorer>();

    /// <summary>
    /// -1 means follow the profile's selected driver. Any other value pins the image to the driver
    /// with that UID.
    /// </summary>
    private int ownDriverId = -1;
    public int OwnDriverId
    {
        get
        {
            return ownDriverId;
        }
        set
        {
            if (ownDriverId != value)
            {
                ownDriverId = value;
                SetColor();
            }
        }
    }

    void Awake()
    {
        image = GetComponent<Image>();
    }

    void OnEnable()
    {
        ColoredImages.Add(this);
        SetColor();
    }

    private void OnDisable()
    {
        ColoredImages.Remove(this);
    }

    public static void Refresh()
    {
        for (int i = 0; i < ColoredImages.Count; i++)
        {
            ColoredImages[i].SetColor();
        }
    }

    private void SetColor()
    {
        if (TuningManager.Instance != null && TuningManager.Pilots.Count > 0 && Profile.Instance.selectedDriver != -1)
        {
            colorGui = TuningManager.Instance.GetDriverColor((DriverTuning)TuningManager.Pilots[TuningManager.Instance.PilotIdByUID(ownDriverId == -1 ? Profile.Instance.selectedDriver : ownDriverId)], usedColorType);
            // Keeps the image's own alpha, so only the RGB comes from the driver color.
            colorGui.a = image.color.a;
            if (!setShader_ColorMulti)
            {
                image.color = colorGui;
            }
            else
            {
                // A new material copy on each call gives this image its own _ColorMulti value,
                // rather than changing a material that other images may share.
                Material colorMat = new Material(image.material);
                colorMat.SetColor("_ColorMulti", colorGui);
                image.material = colorMat;
            }
        }
    }
}
