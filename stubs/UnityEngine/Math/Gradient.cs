// Stand-in for UnityEngine's Gradient, GradientColorKey and GradientAlphaKey (engine not available here): color and
// alpha keys blended linearly, clamped outside the first and last key.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha, time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		// A new gradient is opaque white, as in Unity.
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int i = Span(colorKeys.Length, k => colorKeys[k].time, time, out float t);
			if (i >= 0) c = Color.Lerp(colorKeys[i].color, colorKeys[Math.Min(i + 1, colorKeys.Length - 1)].color, t);
			i = Span(alphaKeys.Length, k => alphaKeys[k].time, time, out t);
			if (i >= 0) c.a = Mathf.Lerp(alphaKeys[i].alpha, alphaKeys[Math.Min(i + 1, alphaKeys.Length - 1)].alpha, t);
			return c;
		}

		// Index of the key where the span holding time starts, and the blend within it; -1 when there are no keys.
		static int Span(int n, Func<int, float> timeOf, float time, out float t)
		{
			t = 0f;
			if (n == 0) return -1;
			for (int i = 0; i < n - 1; i++)
				if (time < timeOf(i + 1)) { t = time <= timeOf(i) ? 0f : (time - timeOf(i)) / (timeOf(i + 1) - timeOf(i)); return i; }
			return n - 1;
		}
	}
}
