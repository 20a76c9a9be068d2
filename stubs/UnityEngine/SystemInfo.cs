// Stand-in for the engine's SystemInfo and DeviceType (UnityEngine): answers for the desktop that
// runs the host.
using System;
using System.Runtime.InteropServices;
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

		/// <summary>A stable id for this machine (a hash of its name), 40 hex digits.</summary>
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

		public static string deviceModel { get { return "PC"; } }

		public static DeviceType deviceType { get { return DeviceType.Desktop; } }

		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
	}
}
