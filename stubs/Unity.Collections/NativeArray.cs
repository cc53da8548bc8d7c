// Stand-in for the engine's native containers (Unity.Collections): NativeArray<T> over a managed array.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
	public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

	public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

	public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
	{
		T[] items;

		public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) { items = new T[length]; }
		public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }

		/// <summary>Stand-in helper: a NativeArray that views the given array without copying (as the engine's views over texture memory do).</summary>
		public static NativeArray<T> View(T[] array) { return new NativeArray<T> { items = array }; }

		public int Length { get { return items?.Length ?? 0; } }
		public bool IsCreated { get { return items != null; } }
		public T this[int index] { get { return items[index]; } set { items[index] = value; } }
		public void CopyTo(T[] array) { Array.Copy(items, array, Length); }
		public void CopyFrom(T[] array) { Array.Copy(array, items, Length); }
		public T[] ToArray() { return (T[])items.Clone(); }
		public void Dispose() { items = null; }
		public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)(items ?? new T[0])).GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
