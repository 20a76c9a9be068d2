// Stand-in for the engine's AndroidJNI (UnityEngine) on an Android device: the Java machine of a
// device on Android 6.0 (API level 23), with the one class and static field that the scripts read
// (android.os.Build$VERSION.SDK_INT). Any other name gives a null handle, as a failed look-up does.
using System;

namespace UnityEngine
{
	public static class AndroidJNI
	{
		internal const int SdkInt = 23;

		public static IntPtr FindClass(string name)
		{
			return name == "android.os.Build$VERSION" ? new IntPtr(1) : IntPtr.Zero;
		}

		public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig)
		{
			return clazz != IntPtr.Zero && name == "SDK_INT" && sig == "I" ? new IntPtr(1) : IntPtr.Zero;
		}

		public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID)
		{
			return fieldID != IntPtr.Zero ? SdkInt : 0;
		}
	}
}
