/*
 * Plays a particle effect with a random sound, can turn it to face away from a rigidbody's motion,
 * and hands it to CrashManager once it is spent. Update sums the particle counts of the effect and
 * its children. It deactivates the effect when the particles have all died after emitting, or when
 * the followed body has nearly stopped.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleDisabler : MonoBehaviour
{
    public Rigidbody rb;
    private ParticleSystem mainPS;
    private bool started;
    public bool rotateToDir;

    [SerializeField]
    private AudioSource source;
    [SerializeField]
    private RandomSound[] soundS;
    private RandomSound sound;

    private List<ParticleSystem> ps = new List<ParticleSystem>();

    private Vector3 lastPos;

    public bool deactivate = true;

    private void Awake()
    {
        Init();
    }
    /// <summary>
    /// Routes the audio source to the first group with the same name in SoundManager's mixer.
    /// GetComponentsInChildren also returns this object's own system, so mainPS is listed twice;
    /// that only inflates the sum, not whether it is zero.
    /// </summary>
    public void Init()
    {
        UnityEngine.Audio.AudioMixerGroup[] groups;
         if (source != null)
         {
             groups = SoundManager.Instance.mixer.FindMatchingGroups(source.outputAudioMixerGroup.name);
             source.outputAudioMixerGroup = groups[0];
         }

        mainPS = GetComponent<ParticleSystem>();
        ps.Add(mainPS);

        ParticleSystem[] childrenPS = GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem child in childrenPS)
        {
            ps.Add(child);
        }

        started = false;
    }

    private void Update()
    {
        int activeParticles = 0;
        if (deactivate)
        {
            if (ps.Count > 0)
            {
                for (int i = 0; i < ps.Count; i++)
                {
                    activeParticles += ps[i].particleCount;
                }
            }

            // started stays false until particles have been seen, so an effect that has not
            // emitted yet is not deactivated for having none.
            if (deactivate && started && activeParticles <= 0 && ps.Count > 0)
            {
                Deactivate();
            }

            if (deactivate && rb != null)
            {
                // A squared speed under 0.5 (about 0.71 units per second) counts as stopped;
                // Deactivate clears rb, so this check fires once.
                if (rb.velocity.sqrMagnitude < 0.5f)
                {
                    Deactivate();
                }
            }

            if (!started && activeParticles > 0)
            {
                started = true;
            }
        }
    }

    private void LateUpdate()
    {

        if (rotateToDir && rb != null)
        {
            if (rb.velocity.sqrMagnitude > 0.2f)
            {
                // Faces opposite the direction of travel, and only above a squared speed of 0.2.
                transform.rotation = Quaternion.LookRotation(-rb.velocity.normalized);
            }

        }
    }

    public void Deactivate()
    {

        transform.parent = null;

        rb = null;

        started = false;
        rotateToDir = false;

        if (CrashManager.Instance)
        {
            CrashManager.Instance.DisableFX(GetComponent<ParticleSystem>());
        }
    }

    public void PlayFX()
    {
        mainPS.Play(true);

        if (source != null)
        {
          sound = soundS[Random.Range(0, soundS.Length)];

            source.clip = sound.clip;
            source.pitch = sound.randomPitch;
            source.volume = sound.randomVolume;

            source.Play();
        }
    }

    public void StopPS()
    {
        if (ps.Count > 0)
        {
            for (int i = 0; i < ps.Count; i++)
            {
                ps[i].Stop();
            }
        }
    }
}
