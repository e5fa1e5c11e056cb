/*
 * Recolours the listed renderers with the selected driver's colour each time the object is
 * enabled. Each renderer's first material slot gets a new material built from the original's
 * shader, with default properties, and the colour for usedColorType goes to the property named by
 * shaderPropertyName.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeamColorer : MonoBehaviour
{

    [SerializeField]
    private ColorTypes usedColorType;
    private Material origMat;
    private Material tempMat;
    [SerializeField]
    private string shaderPropertyName = "_Color";
    [SerializeField]
    private List<MeshRenderer> renderers = new List<MeshRenderer>();

    private void OnEnable()
    {
        SetColor();

    }
    private void SetColor()
    {
        DriverTuning tempTun = (DriverTuning)TuningManager.Instance.GetSelectedDriverTuning();

       
        for (int i = 0; i < renderers.Count; i++)
        {
            MeshRenderer tempRend = renderers[i];
            Color tempColor = TuningManager.Instance.GetDriverColor(tempTun, usedColorType);

            Material[] mats = tempRend.sharedMaterials;
            origMat = mats[0];
            mats[0] = new Material(origMat.shader);
            // sharedMaterials returns a copy of the array, so it must be assigned back for the new
            // material to take effect.
            tempRend.sharedMaterials = mats;
            tempMat = mats[0];
            tempMat.name = "tempMat";

            tempMat.SetColor(shaderPropertyName, tempColor);

        }
    }


}
