// Stand-in for Curvy's control point component (package not available here): a child of its spline whose position shapes the curve.
using UnityEngine;

namespace FluffyUnderware.Curvy
{
	public class CurvySplineSegment : MonoBehaviour
	{
		internal CurvySpline Spline;

		// World position; moving a point makes its spline rebuild on the next query.
		public Vector3 position
		{
			get => transform.position;
			set { transform.position = value; Spline.dirty = true; }
		}
	}
}
