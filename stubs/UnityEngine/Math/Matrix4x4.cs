// Stand-in for UnityEngine's Matrix4x4 (engine not available here): column-vector matrices as in Unity, held as the
// transposed System.Numerics matrix (row-vector convention), so Unity's A * B is Numerics' B * A.
using System;
using N = System.Numerics;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4
	{
		N.Matrix4x4 n;

		Matrix4x4(N.Matrix4x4 n) { this.n = n; }

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4(
			N.Matrix4x4.CreateScale(s.x, s.y, s.z) * N.Matrix4x4.CreateFromQuaternion(new N.Quaternion(q.x, q.y, q.z, q.w)) * N.Matrix4x4.CreateTranslation(pos.x, pos.y, pos.z));

		// Unity's (OpenGL-style) perspective projection: camera looks down -z, depth maps to -1..1.
		public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
		{
			float f = 1f / MathF.Tan(fov * Mathf.Deg2Rad * 0.5f), d = zNear - zFar;
			return new Matrix4x4(new N.Matrix4x4(f / aspect, 0f, 0f, 0f, 0f, f, 0f, 0f, 0f, 0f, (zFar + zNear) / d, -1f, 0f, 0f, 2f * zFar * zNear / d, 0f));
		}

		public Matrix4x4 inverse => new Matrix4x4(N.Matrix4x4.Invert(n, out N.Matrix4x4 i) ? i : default);

		// Element at row r, column c of Unity's matrix.
		public float this[int r, int c] => n[c, r];

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.n * a.n);
	}
}
