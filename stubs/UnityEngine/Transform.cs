// Stand-in for UnityEngine's Transform (engine API, headless): hierarchy and exact local/world math.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTr;
		Vector3 localPos, localScl = Vector3.one;
		Quaternion localRot = Quaternion.identity;

		internal Transform()
		{
		}

		public bool hasChanged { get; set; }
		public Transform parent { get { return parentTr; } set { SetParent(value, true); } }
		public int childCount { get { return children.Count; } }

		public Transform root
		{
			get
			{
				var t = this;
				while (t.parentTr != null)
					t = t.parentTr;
				return t;
			}
		}

		public Vector3 localPosition { get { return localPos; } set { localPos = value; hasChanged = true; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; hasChanged = true; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parentTr == null ? localPos : parentTr.TransformPoint(localPos); }
			set { localPosition = parentTr == null ? value : parentTr.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTr == null ? localRot : parentTr.rotation * localRot; }
			set { localRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Multiplies the local scales up the chain and ignores rotation, whereas Unity's
		/// lossyScale also reflects rotated parents with non-uniform scale.
		/// </summary>
		public Vector3 lossyScale { get { return parentTr == null ? localScl : Vector3.Scale(parentTr.lossyScale, localScl); } }

		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			var v = localPos + localRot * Vector3.Scale(localScl, p);
			return parentTr == null ? v : parentTr.TransformPoint(v);
		}


		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentTr != null)
				p = parentTr.InverseTransformPoint(p);
			return Divide(Quaternion.Inverse(localRot) * (p - localPos), localScl);
		}

		public Vector3 TransformVector(Vector3 v)
		{
			v = localRot * Vector3.Scale(localScl, v);
			return parentTr == null ? v : parentTr.TransformVector(v);
		}

		public Vector3 InverseTransformVector(Vector3 v)
		{
			if (parentTr != null)
				v = parentTr.InverseTransformVector(v);
			return Divide(Quaternion.Inverse(localRot) * v, localScl);
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return rotation * d;
		}



		static Vector3 Divide(Vector3 v, Vector3 s)
		{
			return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
		}


		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}


		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f)
				rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
				localRotation = localRot * q;
			else
				rotation = q * rotation;
		}



		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void Translate(Vector3 translation, Space relativeTo = Space.Self)
		{
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		}



		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentTr)
				return;
			for (var t = newParent; t != null; t = t.parentTr)
				if (t == this)
					return;
			Vector3 pos = position, scl = lossyScale;
			Quaternion rot = rotation;
			parentTr?.children.Remove(this);
			parentTr = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays)
			{
				rotation = rot;
				position = pos;
				localScale = parentTr == null ? scl : Divide(scl, parentTr.lossyScale);
			}
			hasChanged = true;
			Lifecycle.Propagate(go);
		}

		/// <summary>
		/// An out-of-range index throws ArgumentOutOfRangeException from the list here, where Unity
		/// throws UnityException.
		/// </summary>
		public Transform GetChild(int index)
		{
			return children[index];
		}







		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				Transform found = null;
				foreach (var c in t.children)
					if (c.go.name == part)
					{
						found = c;
						break;
					}
				if (found == null)
					return null;
				t = found;
			}
			return t;
		}


		/// <summary>
		/// Walks a copy of the child list, so reparenting children inside a foreach skips none of
		/// them, unlike Unity's enumerator over the live children.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}
	}

	public enum Space
	{
		World,
		Self
	}
}
