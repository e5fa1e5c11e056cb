// Stand-in for UnityEngine's AndroidJavaObject and AndroidJavaClass (no Java here): each call is logged; an object is
// named after its class and constructor arguments, an object result after the call; a string result is the member's
// name, other results are default.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;
		internal AndroidJavaObject(string className, bool quiet) { this.className = className; }
		public AndroidJavaObject(string className, params object[] args) : this(args.Length == 0 ? className : className + "(" + string.Join(", ", args) + ")", true) { }

		public T Get<T>(string fieldName) => Result<T>(fieldName);
		public T GetStatic<T>(string fieldName) => Result<T>(fieldName);
		public void Call(string methodName, params object[] args) => Log(methodName, args);
		public T Call<T>(string methodName, params object[] args) { Log(methodName, args); return Result<T>(methodName); }
		public T CallStatic<T>(string methodName, params object[] args) { Log(methodName, args); return Result<T>(methodName); }
		public void Dispose() { }
		public override string ToString() => className;

		void Log(string methodName, object[] args) => Debug.Log("Android: " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
		T Result<T>(string member) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + member, true)
			: typeof(T) == typeof(string) ? (T)(object)member : default;
	}

	public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className, true) { } }
}
