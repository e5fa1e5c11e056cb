/*
 * Each frame, keeps parameter in hud.pressedPitButton while pressed: it is inserted once at the
 * front and removed on release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Pressable : Selectable
{
    public int parameter;
    public HUDCanvas hud;
    private void Update()
    {
        if(IsPressed())
        {
            if(!hud.pressedPitButton.Contains(parameter))
            {
                hud.pressedPitButton.Insert(0, parameter);
            }
        }
        else if(hud.pressedPitButton.Contains(parameter))
        {
            hud.pressedPitButton.Remove(parameter);
        }
    }
}
