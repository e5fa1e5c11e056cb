// Stand-in for Curvy's global manager (package not available here): holds the pool of spare control points.
using FluffyUnderware.DevTools;

namespace FluffyUnderware.Curvy
{
	public class CurvyGlobalManager : DTSingleton<CurvyGlobalManager>
	{
		public ComponentPool ControlPointPool { get; private set; }

		void Awake() => ControlPointPool = gameObject.AddComponent<ComponentPool>();
	}
}
