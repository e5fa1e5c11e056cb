/*
 * Scene-wide holder of prefabs, camera limits and fuel and tire tuning values, reached through the
 * static Instance. Awake also builds a pool of ten tyre-smoke particle objects, which
 * GetNextParticleSystem hands out in turn.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GameComponents : MonoBehaviour {

    public GameMode gameLogicPrefab;
    public SoundManager soundManagerPrefab;
    public DailyEventController dailyEventControllerPrefab;
    public UIRenderTexture uIRenderTexturePrefab;
    public CarEngineSound carSoundPlayerPrefab;
    public CarEngineSound carSoundAIPrefab;
    public List<AccidentParicle> particlesForAccident;
    private int nextFreeParticles;
    public bool lookIntoTheCurve;
  

    public float trackSpeed = 100;
    public float maxCameraX = float.MaxValue;
    public float minCameraX = float.MinValue;


    [Space(8)]
    public float maxDistanceForConsuption = -1;
    public float maxDistanceForConsuptionTuned = -1;
    public int maxPitCountCanBeReached = -1;
    public float fuelConsuptionFineTune = 1f;
    public float tireAbrationFineTune = 1f;  

    [Space(8)]
    static GameComponents instance;

    /// <summary>
    /// Falls back to a scene search when no instance has registered yet, so Instance may be used
    /// before Awake runs.
    /// </summary>
    public static GameComponents Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GameComponents>();
            }
            return instance;
        }
        set
        {
            instance = value;
        }
    }

    /// <summary>
    /// The first instance to wake keeps the slot, so later copies leave Instance unchanged.
    /// </summary>
    void Awake () {
        if (instance == null)
        {
            instance = this;
        }
        // Replaces any list set in the Inspector with ten fresh TyreSmoke copies.
        particlesForAccident = new List<AccidentParicle>();
        GameObject particle = Resources.Load("TyreSmoke") as GameObject;
        for(int i = 0; i < 10; ++i)
        {
            particlesForAccident.Add(Instantiate(particle).GetComponent<AccidentParicle>());
        }
    }

    /// <summary>
    /// Hands out pooled systems in turn; with ten entries the eleventh call returns the first
    /// again, whether or not it is still playing.
    /// </summary>
    public ParticleSystem GetNextParticleSystem()
    {
        int ret = nextFreeParticles;
        nextFreeParticles ++;
        if(nextFreeParticles == particlesForAccident.Count)
        {
            nextFreeParticles = 0;
        }
        return particlesForAccident[ret].system;
    }


}
