using UnityEngine;

/// <summary>
/// A trackside sound zone made of TriggerChild triggers: the player's car entering one plays a
/// random clip, leaving it stops the sound.
/// </summary>
public class RandomAudioTrigger : MonoBehaviour
{
    [SerializeField]
    private AudioSource source;
    [SerializeField]
    private AudioClip[] clips;

    public void TriggerEnter(Collider other, TriggerChild child)
    {
        if (IsPlayer(other) && !source.isPlaying)
        {
            source.clip = clips[Random.Range(0, clips.Length)];
            source.Play();
        }
    }

    public void TriggerExit(Collider other, TriggerChild child)
    {
        if (IsPlayer(other))
            source.Stop();
    }

    private bool IsPlayer(Collider other)
    {
        return GameMode.Instance != null && CarPhysics.DigOut(other.gameObject) == GameMode.Instance.car;
    }
}
