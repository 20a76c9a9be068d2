// Stand-in for the engine's AndroidJNI (UnityEngine) on an Android device: the Java machine of a
// device on Android 6.0 (API level 23), with the classes and static fields that the scripts read.
// A handle is a class's or field's place in the tables below plus one; an unknown name gives a
// null handle, as a failed look-up does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class AndroidJNI
	{
		internal const int SdkInt = 23;

		static readonly List<string> classes = new List<string> { "android.os.Build$VERSION" };
		static readonly List<string> staticIntFields = new List<string> { "android.os.Build$VERSION.SDK_INT" };
		static readonly int[] staticIntValues = { SdkInt };

		public static IntPtr FindClass(string name)
		{
			return new IntPtr(classes.IndexOf(name) + 1);
		}

		/// <summary>Only int fields ("I") are kept.</summary>
		public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig)
		{
			if (clazz == IntPtr.Zero || sig != "I")
				return IntPtr.Zero;
			return new IntPtr(staticIntFields.IndexOf(classes[(int)clazz - 1] + "." + name) + 1);
		}

		public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID)
		{
			return fieldID == IntPtr.Zero ? 0 : staticIntValues[(int)fieldID - 1];
		}
	}
}
