using System;

namespace Persistence
{
	/// <summary>
	/// One stored value. Load reports (cloud, local) and gives null for a copy it does not have;
	/// Get returns the cached value, re-read after MarkDirty.
	/// </summary>
	public interface IPersistence<T> where T : class
	{
		void Save( T value, Action<bool> saveCallback);
		void Load( Action<T, T> loadCallback);
		T Get();
		void MarkDirty();
	}
}
