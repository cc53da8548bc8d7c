/*
 * Wraps a Unity Transform, forwarding reads and writes to it and invoking a change callback with
 * the previous value only when a write actually changes the parent, position, rotation or local
 * scale. The forward, right and up setters report through the rotation callback by comparing the
 * rotation before and after the write. The SetParent overloads can raise both the parent and the
 * position callbacks, in that order. Conversions move between Transform and wrapper, and the
 * equality operators compare wrapped transforms.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class TransformShim : Component, IEnumerable, IEquatable<TransformShim>
{
	public delegate void e_OnLocalScaleChanged(Vector3 lastLocalScale);
	public delegate void e_OnParentChanged(Transform lastParent);
	public delegate void e_OnPositionChanged(Vector3 lastPosition);
	public delegate void e_OnRotationChanged(Quaternion lastRotation);

	public e_OnPositionChanged OnPositionChanged { get; set; }
	public e_OnRotationChanged OnRotationChanged { get; set; }
	public e_OnLocalScaleChanged OnLocalScaleChanged { get; set; }
	public e_OnParentChanged OnParentChanged { get; set; }

	/// <summary>
	/// Set at construction and refreshed by the position setter and SetParent; moving the wrapped
	/// Transform directly leaves it stale.
	/// </summary>
	public Vector3 cachedPosition { get; private set; }

	[HideInInspector]
	public Transform t;

	public Transform parent
	{
		get { return t.parent; }
		set
		{
			// The old parent is read before assignment so the callback receives it; assigning the
			// current parent raises nothing.
			var p = t.parent;
			if (p != value)
			{
				t.parent = value;

				if (OnParentChanged != null)
					OnParentChanged.Invoke(p);
			}
		}
	}

	public Vector3 position
	{
		get { return t.position; }
		set
		{
			// Unity's Vector3 inequality is approximate, so a very small move counts as no change
			// and raises no callback.
			var p = t.position;
			if (p != value)
			{
				t.position = value;
				cachedPosition = value;

				if (OnPositionChanged != null)
					OnPositionChanged.Invoke(p);
			}
		}
	}

	public Quaternion rotation
	{
		get { return t.rotation; }
		set
		{
			var p = t.rotation;
			if (p != value)
			{
				t.rotation = value;

				if (OnRotationChanged != null)
					OnRotationChanged.Invoke(p);
			}
		}
	}

	public Vector3 localScale
	{
		get { return t.localScale; }
		set
		{
			var p = t.localScale;
			if (p != value)
			{
				t.localScale = value;

				if (OnLocalScaleChanged != null)
					OnLocalScaleChanged.Invoke(p);
			}
		}
	}

	public Vector3 forward
	{
		get { return t.forward; }
		set
		{
			if (t.forward != value)
			{
				// Rotation is saved first because a direction write can leave rotation equal, in
				// which case no callback fires.
				var p = t.rotation;
				t.forward = value;

				if (p != t.rotation && OnRotationChanged != null)
					OnRotationChanged.Invoke(p);
			}
		}
	}

	public Vector3 right
	{
		get { return t.right; }
		set
		{
			if (t.right != value)
			{
				var p = t.rotation;
				t.right = value;

				if (p != t.rotation && OnRotationChanged != null)
					OnRotationChanged.Invoke(p);
			}
		}
	}

	public Vector3 up
	{
		get { return t.up; }
		set
		{
			if (t.up != value)
			{
				var p = t.rotation;
				t.up = value;

				if (p != t.rotation && OnRotationChanged != null)
					OnRotationChanged.Invoke(p);
			}
		}
	}

	TransformShim(Transform transform)
	{
		this.t = transform;

		cachedPosition = t.position;
	}

	public void SetParent(Transform parent)
	{
		var p = t.parent;
		// World position is captured so the callback gets the old world value; for example
		// SetParent(p, false) keeps the local position, so the world position usually moves and
		// OnPositionChanged fires after OnParentChanged.
		var p2 = t.position;
		t.SetParent(parent);

		if (p != t.parent && OnParentChanged != null)
			OnParentChanged.Invoke(p);

		if (p2 != t.position)
		{
			cachedPosition = t.position;

			if (OnPositionChanged != null)
				OnPositionChanged.Invoke(p2);
		}
	}

	public void SetParent(Transform parent, bool worldPositionStays)
	{
		var p = t.parent;
		var p2 = t.position;
		t.SetParent(parent, worldPositionStays);

		if (p != t.parent && OnParentChanged != null)
			OnParentChanged.Invoke(p);

		if (p2 != t.position)
		{
			cachedPosition = t.position;

			if (OnPositionChanged != null)
				OnPositionChanged.Invoke(p2);
		}
	}

	public Transform Find(string name)
	{
		return t.Find(name);
	}

	#region IEnumerable
	/// <summary>
	/// Yields the wrapped Transform's children through its own enumerator.
	/// </summary>
	IEnumerator IEnumerable.GetEnumerator()
	{
		return t.GetEnumerator();
	}
	#endregion

	#region overrides of various operators
	public override string ToString()
	{
		return t.ToString();
	}

	public override int GetHashCode()
	{
		return t.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		// A non-wrapper argument becomes null here and so compares unequal.
		return Equals(obj as TransformShim);
	}

	public bool Equals(TransformShim other)
	{
		// Needs base equality as well as the same wrapped Transform, so this is stricter than the
		// == operators, which compare only the wrapped transforms.
		return other != null &&
			   base.Equals(other) &&
			   EqualityComparer<Transform>.Default.Equals(t, other.t);
	}

	public static bool operator ==(TransformShim a, TransformShim b)
	{
		// Casting to object checks for null by reference without calling these overloaded
		// operators again.
		var isNullA = a as object == null; var isNullB = b as object == null;
		if (isNullA && isNullB) return true;
		else if (isNullA != isNullB) return false;

		return a.t == b.t;
	}
	public static bool operator !=(TransformShim a, TransformShim b)
	{
		var isNullA = a as object == null;var isNullB = b as object == null;
		if (isNullA && isNullB) return false;
		else if (isNullA != isNullB) return true;

		return a.t != b.t;
	}

	public static bool operator ==(Transform a, TransformShim b)
	{
		// The Transform side uses Unity's overloaded equality, which also treats a destroyed
		// object as null.
		var isNullA = a == null; var isNullB = b as object == null;
		if (isNullA && isNullB) return true;
		else if (isNullA != isNullB) return false;

		return a == b.t;
	}
	public static bool operator !=(Transform a, TransformShim b)
	{
		var isNullA = a == null; var isNullB = b as object == null;
		if (isNullA && isNullB) return false;
		else if (isNullA != isNullB) return true;

		return a != b.t;
	}

	public static bool operator ==(TransformShim a, Transform b)
	{
		var isNullA = a as object == null; var isNullB = b == null;
		if (isNullA && isNullB) return true;
		else if (isNullA != isNullB) return false;

		return a.t == b;
	}
	public static bool operator !=(TransformShim a, Transform b)
	{
		var isNullA = a as object == null; var isNullB = b == null;
		if (isNullA && isNullB) return false;
		else if (isNullA != isNullB) return true;

		return a.t != b;
	}

	///<summary>Performs an explicit cast from Transform to TransformShim</summary>
	///<param name='transform'>Source value to be cast.</param>
	///<returns>Casted TransformShim value</returns>
	public static explicit operator TransformShim(Transform transform)
	{
		// Each cast builds a new wrapper, so callbacks set on one wrapper are absent from another
		// wrapping the same Transform.
		if (transform == null) return null;
		return new TransformShim(transform);
	}

	///<summary>Performs an implicit cast from TransformShim to Transform</summary>
	///<param name='shim'>Source value to be cast.</param>
	///<returns>Casted Transform value</returns>
	public static implicit operator Transform(TransformShim shim)
	{
		// A null wrapper converts to a null Transform rather than throwing.
		if (shim == null) return null;
		return shim.t;
	}
	#endregion
}
