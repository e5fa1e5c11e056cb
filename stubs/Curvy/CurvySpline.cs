// Stand-in for Curvy's spline component (package not available here): a Catmull-Rom curve through its control points, TF 0..1 as the share of its length (from an arc-length table).
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
	public enum CurvyInterpolation { CatmullRom }

	public enum CurvyOrientation { Static }

	public class CurvySpline : MonoBehaviour
	{
		public List<CurvySplineSegment> ControlPoints = new List<CurvySplineSegment>();
		public bool Closed;
		public CurvyOrientation Orientation;
		public CurvyInterpolation Interpolation;
		// Table samples per segment.
		public int CacheDensity = 50;

		internal bool dirty = true;
		Vector3[] points;   // control points in the spline's space, as of the last build
		Vector3[] samples;  // curve points at TF k / (samples.Length - 1)
		float[] dist;       // arc length from TF 0 to each sample

		public int ControlPointCount => ControlPoints.Count;
		public float Length { get { Check(); return dist[dist.Length - 1]; } }

		public static CurvySpline Create() => new GameObject("Curvy Spline").AddComponent<CurvySpline>();

		public CurvySplineSegment Add()
		{
			var cp = new GameObject("CP" + ControlPoints.Count.ToString("D4")).AddComponent<CurvySplineSegment>();
			cp.transform.SetParent(transform, false);
			cp.Spline = this;
			ControlPoints.Add(cp);
			dirty = true;
			return cp;
		}

		// Rebuilds the table from the control points' current positions.
		public void Refresh()
		{
			points = new Vector3[ControlPoints.Count];
			for (int i = 0; i < points.Length; i++) points[i] = ControlPoints[i].transform.localPosition;
			int n = Segments * Mathf.Max(1, CacheDensity);
			samples = new Vector3[n + 1];
			dist = new float[n + 1];
			for (int k = 0; k <= n; k++)
			{
				samples[k] = Point((float)k / n);
				if (k > 0) dist[k] = dist[k - 1] + (samples[k] - samples[k - 1]).magnitude;
			}
			dirty = false;
		}

		void Check() { if (dirty) Refresh(); }

		int Segments => Closed ? points.Length : points.Length - 1;

		// A closed spline wraps TF outside 0..1, an open one clamps it.
		float Wrap(float tf) => Closed && (tf < 0f || tf > 1f) ? tf - Mathf.Floor(tf) : Mathf.Clamp01(tf);

		Vector3 P(int i) => Closed ? points[(i % points.Length + points.Length) % points.Length] : points[Mathf.Clamp(i, 0, points.Length - 1)];

		// The curve's own parameter u runs evenly over the segments; TF is the share of the length, so TF × Length is a distance.
		float U(float tf)
		{
			float d = Wrap(tf) * dist[dist.Length - 1];
			int lo = 0, hi = dist.Length - 1;
			while (hi - lo > 1)
			{
				int mid = (lo + hi) / 2;
				if (dist[mid] <= d) lo = mid; else hi = mid;
			}
			float span = dist[hi] - dist[lo];
			return (lo + (span > 0f ? (d - dist[lo]) / span : 0f)) / (dist.Length - 1);
		}

		float TF(float u)
		{
			float f = u * (dist.Length - 1);
			int k = Mathf.Min((int)f, dist.Length - 2);
			return Mathf.Lerp(dist[k], dist[k + 1], f - k) / dist[dist.Length - 1];
		}

		// Segment index and local t of u, with the four points around it.
		void Locate(float u, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3, out float t)
		{
			float f = Wrap(u) * Segments;
			int i = Mathf.Min((int)f, Segments - 1);
			t = f - i;
			p0 = P(i - 1); p1 = P(i); p2 = P(i + 1); p3 = P(i + 2);
		}

		Vector3 Point(float u)
		{
			Locate(u, out var p0, out var p1, out var p2, out var p3, out float t);
			return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (t * t) + (3f * p1 - p0 - 3f * p2 + p3) * (t * t * t));
		}

		// Position in the spline's space.
		public Vector3 Interpolate(float tf) { Check(); return Point(U(tf)); }
		public Vector3 InterpolateFast(float tf) => Interpolate(tf);
		public Vector3 InterpolateByDistance(float distance) => Interpolate(DistanceToTF(distance));

		public Vector3 GetTangent(float tf)
		{
			Check();
			Locate(U(tf), out var p0, out var p1, out var p2, out var p3, out float t);
			return (0.5f * ((p2 - p0) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * t) + (3f * p1 - p0 - 3f * p2 + p3) * (3f * t * t))).normalized;
		}
		public Vector3 GetTangentFast(float tf) => GetTangent(tf);

		public Quaternion GetOrientationFast(float tf) => Quaternion.LookRotation(GetTangent(tf), Vector3.up);

		public float TFToDistance(float tf) => Wrap(tf) * Length;

		public float DistanceToTF(float distance)
		{
			float len = Length;
			return Closed && (distance < 0f || distance > len) ? distance / len - Mathf.Floor(distance / len) : Mathf.Clamp01(distance / len);
		}

		// Nearest table sample, then a ternary search between its neighbours. p is in the spline's space.
		public float GetNearestPointTF(Vector3 p)
		{
			Check();
			int best = 0;
			for (int k = 1; k < samples.Length; k++)
				if ((samples[k] - p).sqrMagnitude < (samples[best] - p).sqrMagnitude) best = k;
			float step = 1f / (samples.Length - 1);
			float a = best * step - step, b = best * step + step;
			if (!Closed) { a = Mathf.Max(a, 0f); b = Mathf.Min(b, 1f); }
			for (int it = 0; it < 24; it++)
			{
				float m1 = a + (b - a) / 3f, m2 = b - (b - a) / 3f;
				if ((Point(m1) - p).sqrMagnitude < (Point(m2) - p).sqrMagnitude) b = m2; else a = m1;
			}
			return TF(Wrap((a + b) * 0.5f));
		}
	}
}
