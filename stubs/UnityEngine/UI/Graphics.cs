// Stand-in for UnityEngine.UI's graphics, canvas and layout components (engine not available here): they hold their
// values; nothing is drawn or laid out.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class Canvas : Behaviour { public Camera worldCamera; public int sortingOrder; }
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material defaultMaterial;
		Material mat;
		public Color color = Color.white;
		public bool raycastTarget = true;
		// Without a material of its own a graphic uses the shared default UI material, as in Unity.
		public Material material { get => mat ?? (defaultMaterial ??= new Material((Shader)null) { name = "Default UI Material" }); set => mat = value; }
		public RectTransform rectTransform => (RectTransform)transform;
	}
	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic { public string text = ""; }
	public class Image : MaskableGraphic { public Sprite sprite; public float fillAmount = 1f; }
	public class RawImage : MaskableGraphic { public Texture texture; }

	public class CanvasScaler : UIBehaviour
	{
		public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
		public ScreenMatchMode screenMatchMode;
		public float matchWidthOrHeight;
	}

	public abstract class LayoutGroup : UIBehaviour { }
	public class HorizontalLayoutGroup : LayoutGroup { }
	public class GridLayoutGroup : LayoutGroup { public Vector2 cellSize = new Vector2(100, 100), spacing; }
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { } // nothing is laid out here
	}
}
