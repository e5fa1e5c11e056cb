// Stand-in for UnityEngine's Random (engine not available here): one generator, seeded from the clock at start as Unity does; InitState seeds it.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(System.Environment.TickCount);

		public static void InitState(int seed) => rng = new System.Random(seed);

		// 0 to 1, both ends included.
		public static float value => rng.Next(0x1000001) / (float)0x1000000;

		// Float range includes max; int range excludes max (and swaps ends when max < min, as Unity does).
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => min == max ? min : min < max ? rng.Next(min, max) : rng.Next(max + 1, min + 1);
	}
}
