// Stand-in for the Unity engine's Android Java bridge: a void call prints its method's name on the console; a
// call that returns a Java object returns a new empty one, any other returns the default value.
using System;

namespace UnityEngine {
	public class AndroidJavaObject : IDisposable {
		public AndroidJavaObject(string className, params object[] args) { }
		static T Result<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default;
		public void Call(string methodName, params object[] args) => Console.WriteLine("Android call: " + methodName);
		public T Call<T>(string methodName, params object[] args) => Result<T>();
		public T CallStatic<T>(string methodName, params object[] args) => Result<T>();
		public T GetStatic<T>(string fieldName) => Result<T>();
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(className) { }
	}
}
