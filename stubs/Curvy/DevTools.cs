// Stand-in for Curvy's DevTools helpers (package not available here): a self-creating singleton component and a pool of spare objects.
using UnityEngine;

namespace FluffyUnderware.DevTools
{
	public class DTSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T instance;

		public static T Instance
		{
			get
			{
				if (!instance)
				{
					instance = FindObjectOfType<T>();
					if (!instance)
					{
						instance = new GameObject(typeof(T).Name).AddComponent<T>();
						DontDestroyOnLoad(instance.gameObject);
					}
				}
				return instance;
			}
		}
	}

	// Spare objects wait as children of the pool's object; Clear destroys them.
	public class ComponentPool : MonoBehaviour
	{
		public void Clear()
		{
			foreach (Transform child in transform) Destroy(child.gameObject);
		}
	}
}
