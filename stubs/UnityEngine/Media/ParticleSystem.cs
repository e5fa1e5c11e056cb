// Stand-in for UnityEngine's ParticleSystem and its modules (engine not available here): play state and settings are
// kept; live particles are counted from emission rate, lifetime and the time since Play/Stop. Nothing is drawn.
using System;

namespace UnityEngine
{
	/// <summary>
	/// The modules are structs that write straight through to the system's fields, so setting a
	/// property on a module copy changes the system, as in Unity. Play and Stop act on this system
	/// and, by default, on those below it. particleCount estimates live particles as the emission
	/// rate times the emitting time still within one lifetime; the result is capped at maxParticles
	/// and is at least one whenever any emitting time lies in that window.
	/// </summary>
	public class ParticleSystem : Component
	{
		public struct MinMaxCurve { public float constant; public MinMaxCurve(float constant) { this.constant = constant; } public static implicit operator MinMaxCurve(float v) => new MinMaxCurve(v); }
		public struct MinMaxGradient
		{
			public Color color; public Gradient gradient;
			public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient { color = c };
			public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient { gradient = g };
		}
		public struct MainModule
		{
			readonly ParticleSystem p; internal MainModule(ParticleSystem p) { this.p = p; }
			public MinMaxCurve startLifetime { get => p.lifetime; set => p.lifetime = value.constant; }
			public float startLifetimeMultiplier { get => p.lifetime; set => p.lifetime = value; }
			public float startSizeMultiplier { get => p.size; set => p.size = value; }
			public float startSpeedMultiplier { get => p.speed; set => p.speed = value; }
			public MinMaxGradient startColor { get => p.color; set => p.color = value; }
			public int maxParticles { get => p.maxParticles; set => p.maxParticles = value; }
		}
		public struct EmissionModule
		{
			readonly ParticleSystem p; internal EmissionModule(ParticleSystem p) { this.p = p; }
			public bool enabled { get => p.emitting; set => p.emitting = value; }
			public MinMaxCurve rateOverTime { get => p.rate; set => p.rate = value.constant; }
			public float rateOverTimeMultiplier { get => p.rate; set => p.rate = value; }
			public MinMaxCurve rateOverDistance { get => p.distanceRate; set => p.distanceRate = value.constant; }
			public float rateOverDistanceMultiplier { get => p.distanceRate; set => p.distanceRate = value; }
		}
		public struct ColorOverLifetimeModule
		{
			readonly ParticleSystem p; internal ColorOverLifetimeModule(ParticleSystem p) { this.p = p; }
			public MinMaxGradient color { get => p.lifeColor; set => p.lifeColor = value; }
		}

		public float duration = 5f, lifetime = 5f, size = 1f, speed = 5f, rate = 10f, distanceRate;
		public bool loop = true, emitting = true;
		public int maxParticles = 1000;
		public MinMaxGradient color = Color.white, lifeColor = new Gradient();
		bool playing, played;
		float playedAt, stopAt;

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
		public bool enableEmission { get => emitting; set => emitting = value; }

		public void Play(bool withChildren = true)
		{
			foreach (var p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
				if (!p.isPlaying) { p.playing = p.played = true; p.playedAt = Time.time; p.stopAt = p.loop ? float.MaxValue : p.playedAt + p.duration; }
		}
		public void Stop(bool withChildren = true)
		{
			foreach (var p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
				if (p.playing) { p.playing = false; p.stopAt = Math.Min(p.stopAt, Time.time); }
		}
		// Playing until stopped, or until a system that does not loop has run its duration and its last particle died.
		public bool isPlaying => playing && Time.time < stopAt + lifetime;
		// Particles emitted (at least the first) within the last lifetime, while emission ran.
		public int particleCount
		{
			get
			{
				float from = Math.Max(playedAt, Time.time - lifetime), to = Math.Min(Time.time, stopAt);
				return !played || to < from || !emitting ? 0 : Math.Min(maxParticles, Math.Max(1, (int)(rate * (to - from))));
			}
		}
	}
}
