// Stand-in for the engine's Collider and BoxCollider (UnityEngine): there is no physics; a
// collider keeps its box and whether it is enabled (NGUI reads them to decide what is clicked),
// and gives its box in world space.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>The world-space box around the collider (a point at the object for a plain collider).</summary>
		public virtual Bounds bounds {
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		/// <summary>The point of bounds nearest to the given point (the point itself when inside).</summary>
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 min = b.min, max = b.max;
			return new Vector3(
				Mathf.Clamp(position.x, min.x, max.x),
				Mathf.Clamp(position.y, min.y, max.y),
				Mathf.Clamp(position.z, min.z, max.z));
		}
	}

	public class BoxCollider : Collider
	{
		/// <summary>The box's centre and size in the object's local space.</summary>
		public Vector3 center { get; set; } = Vector3.zero;

		public Vector3 size { get; set; } = Vector3.one;

		/// <summary>The world-space box that holds the local box's eight corners.</summary>
		public override Bounds bounds {
			get {
				Vector3 half = size * 0.5f;
				Bounds result = new Bounds(transform.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++) {
					var corner = new Vector3(
						(i & 1) == 0 ? -half.x : half.x,
						(i & 2) == 0 ? -half.y : half.y,
						(i & 4) == 0 ? -half.z : half.z);
					result.Encapsulate(transform.TransformPoint(center + corner));
				}
				return result;
			}
		}
	}
}
