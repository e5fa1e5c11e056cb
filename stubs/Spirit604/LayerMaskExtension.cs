// Stand-in for Spirit604's extension methods (package not available here): layer mask membership.
using UnityEngine;

namespace Spirit604.Extensions
{
	public static class LayerMaskExtension
	{
		public static bool HasGO(this LayerMask mask, GameObject go) => (mask.value & (1 << go.layer)) != 0;
	}
}
