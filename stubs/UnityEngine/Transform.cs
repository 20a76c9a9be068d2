// Stand-in for the engine's Transform and RectTransform (UnityEngine): parent, ordered children and
// local position / rotation / scale, with world values computed through the parents.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentRef;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; } = Vector3.zero;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal virtual void CopyFrom(Transform other)
		{
			parentRef = other.parentRef;
			if (parentRef != null)
				parentRef.children[parentRef.children.IndexOf(other)] = this;
			children.AddRange(other.children);
			foreach (Transform child in children)
				child.parentRef = this;
			localPosition = other.localPosition;
			localRotation = other.localRotation;
			localScale = other.localScale;
		}

		#region Hierarchy

		public Transform parent {
			get { return parentRef; }
			set { SetParent(value, true); }
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.parentRef != null)
					t = t.parentRef;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentRef)
				return;
			for (Transform t = newParent; t != null; t = t.parentRef) {
				if (t == this)
					return;
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			if (parentRef != null)
				parentRef.children.Remove(this);
			parentRef = newParent;
			if (newParent != null) {
				newParent.children.Add(this);
				if (newParent.gameObject.isAsset != gameObject.isAsset)
					Engine.SetAssetFlag(gameObject, newParent.gameObject.isAsset);
			}
			if (worldPositionStays) {
				position = worldPos;
				rotation = worldRot;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
			}
			bool isActive = gameObject.activeInHierarchy;
			if (wasActive != isActive)
				Engine.HierarchyActivityChanged(gameObject, isActive);
		}

		public void DetachChildren()
		{
			foreach (Transform child in children.ToArray())
				child.SetParent(null, true);
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.parentRef) {
				if (t == parent)
					return true;
			}
			return false;
		}

		/// <summary>Finds a child (active or not) by name, or by path ("Child/Grandchild").</summary>
		public Transform Find(string name)
		{
			if (name == null)
				return null;
			Transform current = this;
			foreach (string part in name.Split('/')) {
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (Transform child in current.children) {
					if (child.name == part && !child.destroyed) {
						next = child;
						break;
					}
				}
				if (next == null)
					return null;
				current = next;
			}
			return current;
		}

		/// <summary>Old name of Find.</summary>
		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public int GetSiblingIndex()
		{
			return parentRef == null ? Engine.RootIndex(this) : parentRef.children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			// A root object keeps its place here and nothing happens, unlike Unity, which reorders
			// it among the scene's root objects.
			if (parentRef == null)
				return;
			parentRef.children.Remove(this);
			index = Math.Max(0, Math.Min(index, parentRef.children.Count));
			parentRef.children.Insert(index, this);
		}

		public void SetAsLastSibling()
		{
			if (parentRef != null)
				SetSiblingIndex(parentRef.children.Count);
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		#endregion

		#region World values

		public Vector3 position {
			get { return parentRef == null ? localPosition : parentRef.TransformPoint(localPosition); }
			set { localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentRef == null ? localRotation : parentRef.rotation * localRotation; }
			set { localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
		}

		public Vector3 lossyScale {
			// This is only the per-axis product of the local scales, unlike Unity, whose lossy
			// scale also takes account of how parents are rotated and skewed.
			get { return parentRef == null ? localScale : Vector3.Scale(parentRef.lossyScale, localScale); }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles {
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		/// <summary>Local point to world point.</summary>
		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localRotation * Vector3.Scale(localScale, point) + localPosition;
			return parentRef == null ? p : parentRef.TransformPoint(p);
		}

		/// <summary>World point to local point.</summary>
		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parentRef == null ? point : parentRef.InverseTransformPoint(point);
			p = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(Div(p.x, localScale.x), Div(p.y, localScale.y), Div(p.z, localScale.z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		#endregion

		#region Moving

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World)
				position += translation;
			else
				position += TransformDirection(translation);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self)
				localRotation = localRotation * q;
			else
				rotation = q * rotation;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		#endregion
	}

	public class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		/// <summary>The rectangle in local space (its size is sizeDelta; anchors are not resolved).</summary>
		public Rect rect {
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}

		internal override void CopyFrom(Transform other)
		{
			base.CopyFrom(other);
			RectTransform rt = other as RectTransform;
			if (rt != null) {
				anchorMin = rt.anchorMin;
				anchorMax = rt.anchorMax;
				pivot = rt.pivot;
				sizeDelta = rt.sizeDelta;
			}
		}
	}
}
