/*
 * Lets only one in every playingCrowd instances play looping crowd clips, and marks that
 * instance's great-grandparent object name with " - Playing". The other instances silence their
 * sources and remove that suffix.
 */
using UnityEngine;

public class CrowdSoundController : MonoBehaviour {
    public AudioSource[] audioSources;
    public AudioClip[] audioClips;
    public int playingCrowd = 3;

    bool playingSound;
    /// <summary>
    /// Static, so every instance's Start shares it: with playingCrowd 3, the third, sixth and ninth
    /// instances play.
    /// </summary>
    static int crowdNumber = 1;

    public void Start()
    {
        if (crowdNumber == playingCrowd)
        {
            crowdNumber = 1;
            playingSound = true;
        }
        else
        {
            crowdNumber++;

            for (int i = 0; i < audioSources.Length; i++)
            {
                audioSources[i].clip = null;
                audioSources[i].Stop();
            }

            //remove gameobject name postfix
            gameObject.transform.parent.parent.parent.gameObject.name = gameObject.transform.parent.parent.parent.gameObject.name.Split(new string[] { " - Playing" }, System.StringSplitOptions.RemoveEmptyEntries)[0];
        }

        if (playingSound)
        {
            //Add gameobject name postfix
            gameObject.transform.parent.parent.parent.gameObject.name = gameObject.transform.parent.parent.parent.gameObject.name + " - Playing";

            for (int i = 0; i < audioSources.Length; i++)
            {
                audioSources[i].clip = audioClips[Random.Range(0, audioClips.Length)];
                audioSources[i].loop = true;
                audioSources[i].Play();
            }
        }
    }
}
