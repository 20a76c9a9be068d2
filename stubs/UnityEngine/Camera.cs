// Stand-in for the engine's Camera (UnityEngine): draws nothing, but keeps its settings and maps
// points between world, viewport and screen as an orthographic camera would: the view is
// 2 * orthographicSize high and aspect times that wide, centred on the camera's position and
// turned with its rotation; z is the distance in front of the camera.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float? _aspect;

		public float orthographicSize { get; set; } = 5f;

		public bool orthographic { get; set; } = true;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public float depth { get; set; }

		public int cullingMask { get; set; } = -1;

		/// <summary>The part of the screen drawn to, in viewport units (0..1).</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		/// <summary>The part of the screen drawn to, in pixels.</summary>
		public Rect pixelRect {
			get {
				Rect r = rect;
				return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
			}
		}

		/// <summary>Width over height: the screen's ratio unless set.</summary>
		public float aspect {
			get {
				if (_aspect.HasValue)
					return _aspect.Value;
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
			set { _aspect = value; }
		}

		public void ResetAspect()
		{
			_aspect = null;
		}

		#region Finding cameras
		/// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
		public static Camera main {
			get {
				Camera[] cams = allCameras;
				foreach (Camera c in cams)
					if (c.gameObject.CompareTag("MainCamera"))
						return c;
				return cams.Length > 0 ? cams[0] : null;
			}
		}

		/// <summary>The enabled cameras on active objects.</summary>
		public static Camera[] allCameras {
			get {
				return System.Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled);
			}
		}

		#endregion

		#region Mapping points
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = orthographicSize;
			float halfWidth = halfHeight * aspect;
			var local = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = orthographicSize;
			float halfWidth = halfHeight * aspect;
			return new Vector3(
				halfWidth != 0f ? local.x / halfWidth * 0.5f + 0.5f : 0.5f,
				halfHeight != 0f ? local.y / halfHeight * 0.5f + 0.5f : 0.5f,
				local.z);
		}

		Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(
				p.width != 0f ? (position.x - p.x) / p.width : 0f,
				p.height != 0f ? (position.y - p.y) / p.height : 0f,
				position.z);
		}

		Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}
		#endregion
	}
}
