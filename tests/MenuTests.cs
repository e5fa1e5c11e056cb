using System;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class MenuTests
{
    [Fact]
    public void MenuSceneDrivesTheCarAndTheCamera()
    {
        using GameHost host = TestHost.Guest();
        Transform car = Menu3d.Instance.playerCarPrefabTR, wheel = car.Find("Wheel_RR");
        Vector3 carStart = car.position, camStart = Camera.main.transform.position;
        string log = TestHost.Log(() => host.Run("frames 300"));
        Assert.DoesNotContain("Exception", log);
        Assert.StartsWith("Racecar_Chevrolet_menu", car.name);
        Assert.NotEqual(carStart, car.position);
        Assert.NotEqual(camStart, Camera.main.transform.position);
        // The wheels spin at scrollSpeed (360 degrees a second): 12 degrees in a frame of 1/30 s.
        Vector3 before = wheel.localRotation * Vector3.up;
        host.Run("frames 1");
        Assert.Equal(12.0, Math.Acos(Vector3.Dot(before, wheel.localRotation * Vector3.up)) * 180 / Math.PI, 1);
    }
}
