/*
 * Drives a particle system that trails a point offset from a car's rendered model, and plays a
 * looping skid sound alongside it. Activate must be called first. Until then the body is null, so
 * each LateUpdate stops emission, resets the size timer once no particles remain, and keeps the
 * sound off. While attached, sideways speed decides whether particles play. The longer the slide
 * lasts, the larger and sparser the particles become. Donut mode (SetDonut) stops that per-frame
 * sizing and lets SetrateOvertime set the emission rate and the sound's pitch and volume through
 * adj. While enabled, SoundManager.pauseMute pauses and resumes the sound.
 */
using UnityEngine;

public class AccidentParicle : MonoBehaviour
{

	private CarPhysics car;
	private Rigidbody body;

	private Transform renderTransform;
	private Transform playerRenderTransform;

	[HideInInspector]
	public ParticleSystem system;
	[HideInInspector]
	private ParticleSystem.EmissionModule emission;


	[Header("Tapasztalati Konstansok")]
	public float emissionRate = 2;
	public float sizeAdjust = 10;
	public float sizeMin = 0.2f;
	public float velMin = 0.1f;
	public float sizeOverTime = 0.1f;
	/// <summary>
	/// Grows only while the system plays, by deltaTime times sizeOverTime. It drops to 0 when the
	/// car has no speed or no sideways speed, or when it is detached and the last particle has
	/// gone.
	/// </summary>
	private float timeElapsed = 1;
	private float axle = 1;
	private float sideSpeed;
	private float side;

	[SerializeField] private float fade = 1;
	private bool always_play;
	private bool donut = false;

	#region SkidSound

	[Header("Skid Sound")]
	[SerializeField]
	private AudioSource source;
	[SerializeField]
	private AudioClip[] clips;
	[SerializeField]
	private Vector2 pitchTrem = new Vector2(0.7f, 1.2f);
	private float _pitchTrem;
	[SerializeField]
	private Vector2 volTrem = new Vector2(0.7f, 1.2f);
	private float _volTrem;
	[SerializeField]
	private float adjOffset = 200f;
	private float adj = 0;
	private bool skidSound = false;

	private bool fading;
	private bool paused;

	#endregion

	#region Unity methods
	private void Awake()
	{
		system = GetComponent<ParticleSystem>();
		// Module structs forward writes to their particle system, so assignments through this
		// cached copy take effect.
		emission = system.emission;
	}

	void Start()
	{
	}

	void Update()
	{
		if (!system) {
			system = GetComponent<ParticleSystem>();
			emission = system.emission;
		}
	}

	void LateUpdate()
	{
		if (!body) {
			if (system.isPlaying) {
				system.Stop();
			}

			if (system.particleCount == 0) {
				timeElapsed = 0;
			}
			SetSkidSound(false);
			return;
		}

		ParticleSystem.MainModule main = system.main;

		if (!donut) {
			// The sideways component is the velocity projected on the car's right axis; its sign
			// gives the slide direction, so later checks use its absolute value.
			float v = body.velocity.sqrMagnitude;
			sideSpeed = Vector3.Dot(car.transform.right, body.velocity);

			if (v > 0 && sideSpeed != 0) {
				if (system.isPlaying) {
					timeElapsed += Time.deltaTime * sizeOverTime;
				}
				// Example: sizeAdjust 10 and timeElapsed 0.01 give 0.1, clamped to sizeMin 0.2, so
				// the rate is 2 / 0.2 = 10 per second. At timeElapsed 0.5, val is 5 and the rate
				// is 0.4.
				float val = sizeAdjust * timeElapsed;
				if (val < sizeMin) {
					val = sizeMin;
				}

				main.startSizeMultiplier = val;
				emission.rateOverTime = emissionRate / val;
			}
			else {
				timeElapsed = 0;
			}
		}

		// Places the emitter axle units along the model's forward axis and side units along its
		// right axis.
		transform.position = renderTransform.position + (renderTransform.forward * axle) + (renderTransform.right * side);


		if (always_play) {
			if (!system.isPlaying) {
				system.Play();
			}
		}
		else {
			// A speed exactly equal to velMin neither starts nor stops the system.
			if (!system.isPlaying && Mathf.Abs(sideSpeed) > velMin) {
				system.Play();
			}
			if (system.isPlaying && Mathf.Abs(sideSpeed) < velMin) {
				system.Stop();
			}
			Vector3 dir = transform.position - playerRenderTransform.position;
			// Stops when the emitter lies more than 10 units behind the player's model along its
			// forward axis. The early return also skips the sound updates for that frame.
			if (Vector3.Dot(playerRenderTransform.forward, dir) < -10) {
				system.Stop();
				return;
			}
		}

		// Code only reaches here with a body set, so the sound turns on whenever it is off.
		// Outside donut mode, the next check can turn it off again in the same frame when sideways
		// speed is below velMin.
		if (!skidSound && (body != null || car != null)) {
			SetSkidSound(true);
		}
		if (skidSound && body == null && car == null || (!donut && skidSound && Mathf.Abs(sideSpeed) < velMin)) {
			SetSkidSound(false);
		}
		if (skidSound) {
			SkidSoundUpdate();
		}
	}

	#endregion

	#region Custom methods

	/// <summary>
	/// Requires the car to carry a Rigidbody and a SplineCar, and GameMode.Instance.car to be set.
	/// The emitter is first zeroed locally, then moved to the model's world position.
	/// </summary>
	public void Activate(CarPhysics car, float axle, float side = 0, bool always_play = false)
	{
		this.car = car;
		this.axle = axle;
		this.side = side;
		this.always_play = always_play;
		body = car.GetComponent<Rigidbody>();
		renderTransform = car.GetComponent<SplineCar>().getObject().transform;
		playerRenderTransform = GameMode.Instance.car.GetComponent<SplineCar>().getObject().transform;
		transform.localPosition = Vector3.zero;
		transform.position = renderTransform.position;
		system.Play();
	}

	public void SetStartLifetime(float value)
	{
		ParticleSystem.MainModule main = system.main;
		main.startLifetime = value;
	}

	public void SetMaxParticles(int value)
	{
		ParticleSystem.MainModule main = system.main;
		main.maxParticles = value;
	}


	public void SetrateOvertime(float value)
	{
		emission.rateOverTime = value;
		// Example: adjOffset 200 and value 300 give adj 1, so donut pitch and volume equal the
		// randomized base. A value of 200 gives adj 0, which halves pitch and mutes volume.
		adj = (value - adjOffset) / 100;
		Debug.Log("Donut: " + value);
	}

	public void SetDonut(bool value)
	{
		donut = value;
	}

	private void SetSkidSound(bool skid)
	{
		if (source == null)
		{
			return;
		}

		skidSound = skid;

		if (skid)
		{

			if (source.clip == null)
			{
				// Picks a clip only if none is assigned yet. This needs a non-empty clips array,
				// because the upper bound of Random.Range for ints is exclusive.
				source.clip = clips[Random.Range(0, clips.Length)];

			}
			if (source.loop == false)
			{
				source.loop = true;
			}
			_pitchTrem = pitchTrem.RandomVec();
			source.pitch = _pitchTrem;
			_volTrem = volTrem.RandomVec();
			source.volume = _volTrem * 1.2f;

			if (!source.isPlaying)
			{
				source.Play();
			}
		}
		else
		{
			source.Stop();
		}
	}

	/// <summary>
	/// Outside donut mode, the pitch and volume chosen in SetSkidSound stay fixed.
	/// </summary>
	private void SkidSoundUpdate()
	{
		if (source == null)
		{
			return;
		}

		if (donut)
		{
			source.pitch = (_pitchTrem * ((adj / 2) + 0.5f));
			source.volume = (_volTrem * adj);
		}
	}

	#endregion

	private void OnDisable()
	{
		// kikapcs os engedélyezéskor deregisztrálás menüben hallható

		SoundManager.pauseMute -= PauseMute;

		if (source != null)
		{
			source.Stop();
		}
	}

	private void OnEnable()
	{
		SoundManager.pauseMute += PauseMute;
	}

	/// <summary>
	/// Any source is paused rather than stopped, so playback resumes from the same point on unmute.
	/// </summary>
	private void PauseMute(bool mute)
	{
		paused = mute;
		if (source != null)
		{

			if (mute)
			{
				source.Pause();
			}
			else
			{
				source.UnPause();
			}
		}
	}

}
