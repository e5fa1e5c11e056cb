/*
 * Keeps at most one selected button per group number, across all instances, by using static lists.
 * buttons holds the objects of enabled controllers and actives holds the selected ones. Selecting
 * a button first deselects any active button with the same group, then marks itself with text
 * colour and an optional image. Disabling a button removes it from both lists and deselects it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ButtonActivationController : MonoBehaviour
{
    /// <summary>
    /// Static, so these lists are shared by every instance in every group.
    /// </summary>
    static List<GameObject> buttons = new List<GameObject>();
    static List<GameObject> actives = new List<GameObject>();

    [SerializeField]
    int group;

    [Space(8)]
    [SerializeField]
    bool firstActive = false;

    bool isActive = false;

    [SerializeField]
    bool textColoring;
    [SerializeField]
    GameObject selectedStateImage;

    [Space(8)]
    [SerializeField]
    Color selectedTextColor = Color.black;
    Color startTextColor = Color.white;
    [SerializeField]
    float selectedStateAlpha = 1f;

    void Awake()
    {
        // Saves the child Text's starting colour so DeSelect can restore it; the object needs a
        // Text child.
        startTextColor = GetComponentInChildren<Text>().color;
    }

    void OnEnable()
    {
        // Counts the selected buttons in this group; a firstActive button selects itself only when
        // that count is zero, so an existing selection is kept.
        int count = 0;
        for (int i = 0; i < actives.Count; i++)
        {
            if (actives[i].GetComponent<ButtonActivationController>().group == group)
                count ++;
        }

        if (firstActive && gameObject.activeSelf && count == 0)
            Select();

        buttons.Add(gameObject);
    }

    void OnDisable()
    {
        if (buttons.Contains(gameObject))
            buttons.Remove(gameObject);

        if (actives.Contains(gameObject))
            actives.Remove(gameObject);

        DeSelect();
    }

    /// <summary>
    /// DeSelect also takes each matching button out of actives.
    /// </summary>
    void DeselectActiveItemFromGroup (int groupId)
    {
        for (int i = 0; i < actives.Count; i++)
        {
            if (actives[i].GetComponent<ButtonActivationController>().group == groupId)
                actives[i].GetComponent<ButtonActivationController>().DeSelect();
        }
    }

    public void Select()
    {
        DeselectActiveItemFromGroup(group);

        isActive = true;
        actives.Add(gameObject);

        if (textColoring)
            GetComponentInChildren<Text>().color = selectedTextColor;


        if (selectedStateImage != null)
            selectedStateImage.SetActive(true);
    }

    void DeSelect()
    {
        isActive = false;
        if (textColoring)
            GetComponentInChildren<Text>().color = startTextColor;
        if (actives.Contains(gameObject))
            actives.Remove(gameObject);


        if (selectedStateImage != null)
            selectedStateImage.SetActive(false);
    }
}
