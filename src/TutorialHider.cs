using System.Collections.Generic;
using UnityEngine;

public class TutorialHider : MonoBehaviour
{
    [SerializeField]
    public List<GameObject> dontShowInSelectAvatarTutorial;
    [SerializeField]
    public List<GameObject> destroyInSelectAvatarTutorial;


    [Space(8)]
    [SerializeField]
    public List<Transform> highlightables;
    [SerializeField]
    Transform greyPanel;

    Transform originalPanel;

    [SerializeField]
    List <string> hudTutorialtexts;
    [SerializeField]
    IngameTutorial.eIngameTutorialSteps step = IngameTutorial.eIngameTutorialSteps.eITS_Avatar;

    bool intiTutorial = true;

    [SerializeField]
    Transform eventHUD;
    [SerializeField]
    string eventText;



    int highLighted = 0;
    int eventHud = 0;
    bool missinHUDShown = false;
    // Start is called before the first frame update
    void Start()
    {
        if (step == IngameTutorial.eIngameTutorialSteps.eITS_Avatar)
        {
            if(Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_SelectAvatarClick])
            {
                enabled = false;
                return;
            }
            else
            {
                GetComponent<HeaderCanvas>().AvatarSubMenuObject.SetActive(true);
            }
        }
        if (step == IngameTutorial.eIngameTutorialSteps.eITS_HUD)
        {
            enabled = false;
            if(Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_HUDEventSlot])
                eventHud = 2;
            else
                eventHud = 0;

            if(!Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_HUDMission])
            {
                Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_SelectAvatarClick] = true;
#if !UNITY_EDITOR
                SetupManager.Instance.SaveProfile();
#endif
            }
            return;
        }
        CanvasManager.Instance.EnableGuiTutorialCanvas(true);
        CanvasManager.Instance.guiTutorialCanvas.SetTutorialInfobox("Welcome to Thunder Road Racing! I’m Alex Rivers, and I will guide you through the tutorial. Chose your favorite driver!\nLater you can modify your choice in the Avatar menu.", "WelcomeTutorial", 2, "SELECT TO CONTINUE", false);

        SoundManager.Play(SfxArrayEnum.TutorialPopUP);
    }
    void HideElements()
    {
        if(step == IngameTutorial.eIngameTutorialSteps.eITS_Avatar)
        {
            for (int i = 0; i < dontShowInSelectAvatarTutorial.Count; i++)
            {
                dontShowInSelectAvatarTutorial[i].SetActive(false);
            }
            for (int i = 0; i < destroyInSelectAvatarTutorial.Count; i++)
            {
                Destroy(destroyInSelectAvatarTutorial[i]);
            }
            if (CanvasManager.Instance.actualMainMenu)
                CanvasManager.Instance.actualMainMenu.gameObject.SetActive(false);
        }
    }

    void ShowRecursivly(Transform t, bool value)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            ShowRecursivly(t.GetChild(i), value);
            t.gameObject.SetActive(value);
        }

    }

    // Update is called once per frame
    void Update()
    {
        if ((step == IngameTutorial.eIngameTutorialSteps.eITS_Avatar) && (!Profile.Instance.tutorials[(int)step]) && intiTutorial)
        {
            HideElements();
            intiTutorial = false;
        }
        if (step == IngameTutorial.eIngameTutorialSteps.eITS_HUD && !Profile.Instance.tutorials[(int)step])
        {
            if(Input.GetMouseButtonUp(0))
            {
                Show();
            }
        }
        else
        if (step == IngameTutorial.eIngameTutorialSteps.eITS_HUD && ((!Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_HUDEventSlot]) || (eventHud == 1)))
        {
            if(Input.GetMouseButtonUp(0))
            {
                ShowEvent();
            }
        }

    }

    private void OnDestroy()
    {
        CanvasManager.Instance.EnableGuiTutorialCanvas(false);
    }

    public void ShowMissionHUD()
    {
        if(!missinHUDShown)
        {
            enabled = true;
            originalPanel = highlightables[(int)IngameTutorial.eIngameTutorialMissionHudSteps.eITMHS_Mission].parent;
            highlightables[(int)IngameTutorial.eIngameTutorialMissionHudSteps.eITMHS_Mission].parent = greyPanel;
            greyPanel.gameObject.SetActive(true);
            CanvasManager.Instance.guiTutorialCanvas.SetTutorialInfobox(hudTutorialtexts[(int)IngameTutorial.eIngameTutorialMissionHudSteps.eITMHS_Mission], "HUD_" +((int)IngameTutorial.eIngameTutorialMissionHudSteps.eITMHS_Mission).ToString(), 2, "TAP TO CONTINUE", true);

            SoundManager.Play(SfxArrayEnum.TutorialPopUP);

            missinHUDShown = true;
        }
        else
        {
            enabled = false;
            highlightables[(int)IngameTutorial.eIngameTutorialMissionHudSteps.eITMHS_Mission].parent = originalPanel;
            greyPanel.gameObject.SetActive(false);
            Time.timeScale = 1.0f;
            Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_HUDMission] = true;
        }
    }

    public void Show()
    {
        if(step == IngameTutorial.eIngameTutorialSteps.eITS_HUD)
        {
            if(highLighted == 0)
            {
                Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_SelectAvatarClick] = true;
#if !UNITY_EDITOR
                SetupManager.Instance.SaveProfile();
#endif
            }
            if (originalPanel)
            {
                highlightables[highLighted - 1].parent = originalPanel;
            }
            else
            {
                Time.timeScale = 0.0f;
                CanvasManager.Instance.EnableGuiTutorialCanvas(true);
            }
            if (highLighted < highlightables.Count)
            {
                enabled = true;
                originalPanel = highlightables[highLighted].parent;
                highlightables[highLighted].parent = greyPanel;
                greyPanel.gameObject.SetActive(true);
                if (highLighted < hudTutorialtexts.Count)
                {
                    CanvasManager.Instance.guiTutorialCanvas.SetTutorialInfobox(hudTutorialtexts[highLighted], "HUD_" + highLighted.ToString(), 2, "TAP TO CONTINUE", true);
                }
                else
                {
                    CanvasManager.Instance.guiTutorialCanvas.SetTutorialInfobox("NO TEXT", "HUDi", 0, "TAP TO CONTINUE", false);
                }

                SoundManager.Play(SfxArrayEnum.TutorialPopUP);

                highLighted++;
            }
            else
            {
                enabled = false;
                greyPanel.gameObject.SetActive(false);
                Time.timeScale = 1.0f;
                CanvasManager.Instance.EnableGuiTutorialCanvas(false);
                
                Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_HUDMission] = true;
            }
        }
    }

    public void ShowEvent()
    {
        Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_HUDEventSlot] = true;
    }
    public void Hide()
    {
        enabled = false;
        greyPanel.gameObject.SetActive(false);
        if(originalPanel)
        {
            eventHUD.parent = originalPanel;
        }
        CanvasManager.Instance.EnableGuiTutorialCanvas(false);
        Time.timeScale = 1.0f;
    }

}
