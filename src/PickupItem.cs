/*
 * Drives a collectible on the track. Until collected it bobs up and down and moves forward at half
 * the car's top speed. On its first trigger contact it credits the reward to GameMode, updates
 * SpawnManager, raises the static itemPickedUp event while a run is live, plays sound and
 * particles, then flies up out of view. Once it falls 20 units behind the car it disables itself
 * and its spline object and clears the collected flag, so OnEnable can reset it for reuse.
 */
using UnityEngine;

public class PickupItem : MonoBehaviour
{
    public delegate void ItemPickedUp(eRewardType type);
    /// <summary>
    /// Static, so every pickup shares one subscriber list.
    /// </summary>
    public static ItemPickedUp itemPickedUp;

    public eRewardType myRewardType;
    public int rewardAmount = 1;
    /// <summary>
    /// Prevents paying out twice and is cleared only when the item drops behind the car.
    /// </summary>
    bool rewardAdded = false;
    float timer = 0;
    GameObject splineObject;

    [SerializeField] sfxContainer sfx;
    [SerializeField] AudioSource source;
    [SerializeField] ParticleSystem idlePS;
    [SerializeField] ParticleSystem pickedUpPS;

    void Start()
    {
        // Cached here; OnEnable runs before Start on the first activation, so its spline branch is
        // skipped that time.
        splineObject = GetComponent<SplineCar>().getObject();

        // Rebinds the source to the first group in SoundManager's mixer whose name matches the
        // current group. With no match, group[0] throws.
        UnityEngine.Audio.AudioMixerGroup[] group = SoundManager.Instance.mixer.FindMatchingGroups(source.outputAudioMixerGroup.name);
        source.outputAudioMixerGroup = group[0];
    }

    void LateUpdate()
    {
        if (transform.position.z < GameMode.Instance.car.transform.position.z - 20f)
        {
            this.gameObject.SetActive(false);
            splineObject.SetActive(false);
            rewardAdded = false;
        }
        else if (!rewardAdded)
        {
            Vector3 position = transform.position;

            // Height swings between 0.5 and 1.5 around 1, with the sine argument advancing ten
            // radians per second.
            position.y = 1f + Mathf.Sin(timer * 10f) * 0.5f;
            timer += Time.deltaTime;

            // At a top speed of 40 the item advances 20 units per second, so the car closes in on
            // it.
            float zSpeed = GameMode.Instance.car.topSpeed * 0.5f;
            position.z += zSpeed * Time.deltaTime;

            transform.position = position;
        }

        if (rewardAdded)
        {
            // Rises 25 units per second while keeping pace with the car's body along z, and stops
            // once above height 50.
            if (transform.position.y < 50f)
            {
                transform.position += new Vector3(0, 25f * Time.deltaTime, GameMode.Instance.car.GetBody().velocity.z * Time.deltaTime);
            }
        }
    }
    
    void OnEnable()
    {
        if (splineObject)
        {
            splineObject.SetActive(true);
            Vector3 position = transform.position;
            // Drops the height back to 0 after the upward flight of the previous use.
            position.y = 0;
            transform.position = position;
        }

        if (source.isPlaying)
        {
            source.Stop();
        }

        if (idlePS != null)
        {
            idlePS.Play();

        }

        if (pickedUpPS != null)
        {
            pickedUpPS.Stop();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!rewardAdded)
        {
            GameMode.Instance.AddCollectibleItem(myRewardType, rewardAmount);
            SpawnManager.Instance.IncreasePickupItemYard(myRewardType);
            // The reward is added on contact with any collider, but listeners are told only while
            // the game is in-game with no game-over reason pending.
            if (GameMode.Instance.state == GameMode.eState.ingame && GameMode.Instance.gameOverReasonTemp == GameMode.eGameOverReason.None
                && itemPickedUp != null)
            {
                itemPickedUp(myRewardType);
            }
            Play();
            rewardAdded = true;
        }
    }

    void Play()
    {
        // Integer Random.Range excludes the upper bound, so every clip index is in range; an empty
        // clips array makes index 0 invalid.
        source.clip = sfx.clips[Random.Range(0, sfx.clips.Length)];
        if (sfx.randomize)
        {
            source.volume = sfx.randomVolume;
            source.pitch = sfx.randomPitch;
        }
        if (source.clip != null)
            source.Play();

        if (pickedUpPS != null)
            pickedUpPS.Play();
    }

    void OnDisable()
    {
        if (idlePS != null)
        {
            idlePS.Stop();
        }

        if (pickedUpPS != null)
        {
            pickedUpPS.Stop();
        }
    }
}
