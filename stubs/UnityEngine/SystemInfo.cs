// Stand-in for the engine's SystemInfo and DeviceType (UnityEngine): answers for an Android phone
// (the device of AndroidJNI's stand-in) that takes the name of the machine running the host.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public static class SystemInfo
	{
		static string _deviceUniqueIdentifier;

		/// <summary>A stable id for this device (a hash of the machine's name), 40 hex digits.</summary>
		public static string deviceUniqueIdentifier {
			get {
				if (_deviceUniqueIdentifier == null) {
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
					_deviceUniqueIdentifier = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return _deviceUniqueIdentifier;
			}
		}

		public static string deviceName { get { return Environment.MachineName; } }

		public static string deviceModel { get { return "Generic Android phone"; } }

		public static DeviceType deviceType { get { return DeviceType.Handheld; } }

		public static string operatingSystem { get { return "Android OS 6.0 / API-" + AndroidJNI.SdkInt; } }
	}
}
