// Stand-in for the Malee "Reorderable List" editor package (Malee): ReorderableArray<T> is a serializable list; [Reorderable] only marks the field for the editor.
using System;
using System.Collections.Generic;

namespace Malee
{
	[Serializable]
	public class ReorderableArray<T> : List<T>
	{
		public ReorderableArray() { }
		public ReorderableArray(int capacity) : base(capacity) { }
		public int Length { get { return Count; } }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ReorderableAttribute : Attribute
	{
		public ReorderableAttribute() { }
		public ReorderableAttribute(string elementNameProperty) { }
	}
}
