// Stand-in for UnityEngine's Plane and GeometryUtility (engine not available here): planes as normal and distance,
// camera frustum planes and the box-against-frustum test.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Plane
	{
		public Vector3 normal;
		public float distance;

		public Plane(Vector3 inNormal, float d) { normal = inNormal; distance = d; }

		public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(normal, p) + distance;
	}

	public static class GeometryUtility
	{
		// Left, right, bottom, top, near, far planes of the camera's view (Gribb-Hartmann), normals pointing inward.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			// World to camera space: the inverse of the camera's pose, with z flipped (camera space looks down -z).
			Matrix4x4 view = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(camera.transform.position, camera.transform.rotation, Vector3.one).inverse;
			Matrix4x4 m = camera.projectionMatrix * view;
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				int row = i / 2;
				float s = i % 2 == 0 ? 1f : -1f;
				Vector3 n = new Vector3(m[3, 0] + s * m[row, 0], m[3, 1] + s * m[row, 1], m[3, 2] + s * m[row, 2]);
				float d = m[3, 3] + s * m[row, 3], len = n.magnitude;
				planes[i] = new Plane(n / len, d / len);
			}
			return planes;
		}

		// True unless the box lies wholly behind one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane p in planes)
			{
				Vector3 e = bounds.extents, n = p.normal;
				float reach = e.x * MathF.Abs(n.x) + e.y * MathF.Abs(n.y) + e.z * MathF.Abs(n.z);
				if (p.GetDistanceToPoint(bounds.center) + reach < 0f) return false;
			}
			return true;
		}
	}
}
