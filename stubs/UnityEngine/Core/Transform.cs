// Stand-in for UnityEngine's Transform and RectTransform (engine not available here): hierarchy, local values,
// world values computed through the parents, siblings, Find by path; RectTransform holds its layout values.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		Vector3 lp = Vector3.zero, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
		public Vector3 position
		{
			get => parentT == null ? lp : parentT.TransformPoint(lp);
			set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentT == null ? lr : parentT.rotation * lr;
			set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p) { var v = lp + lr * Vector3.Scale(ls, p); return parentT == null ? v : parentT.TransformPoint(v); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var v = parentT == null ? p : parentT.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(lr) * (v - lp), ls);
		}
		public Vector3 TransformVector(Vector3 v) { var r = lr * Vector3.Scale(ls, v); return parentT == null ? r : parentT.TransformVector(r); }
		static Vector3 Div(Vector3 v, Vector3 s) => new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

		public void Rotate(float x, float y, float z) => lr = lr * Quaternion.Euler(x, y, z);
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			if (relativeTo == Space.Self) lr = lr * Quaternion.AngleAxis(angle, axis); else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public Transform parent { get => parentT; set => SetParent(value, true); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentT || p == this) return;
			Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
			bool was = go.activeInHierarchy;
			if (parentT != null) { go.sceneHandle = root.go.sceneHandle; parentT.children.Remove(this); }
			parentT = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays)
			{
				rotation = wr;
				position = wp;
				ls = p != null ? Div(ws, p.lossyScale) : ws;
			}
			EngineHost.ActiveChanged(go, was);
		}
		public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
			{
				t = t.children.Find(c => c.go.objName == part);
				if (t == null) return null;
			}
			return t;
		}

		internal virtual void CopyFrom(Transform src) { lp = src.lp; lr = src.lr; ls = src.ls; }
		internal RectTransform ToRect()
		{
			var r = new RectTransform { go = go, parentT = parentT, children = children };
			r.CopyFrom(this);
			if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = r;
			foreach (var c in children) c.parentT = r;
			go.comps[0] = r;
			dead = true;
			return r;
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// In Unity, anchoredPosition and sizeDelta move and size the object, and setting
		/// anchoredPosition changes localPosition. Here both are plain stored values that position
		/// and TransformPoint never read.
		/// </summary>
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; }
		// Anchors stay at the parent's centre and the pivot at the middle (no caller changes them).
		static readonly Vector2 pivot = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// Unity also exposes settable anchorMin, anchorMax and pivot. This stub has no such
		/// members, so offsetMin and offsetMax always assume centred anchors and a middle pivot.
		/// </summary>
		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
			set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
			set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
		internal override void CopyFrom(Transform src)
		{
			base.CopyFrom(src);
			if (src is RectTransform r) { anchoredPosition = r.anchoredPosition; sizeDelta = r.sizeDelta; }
		}
	}
}
