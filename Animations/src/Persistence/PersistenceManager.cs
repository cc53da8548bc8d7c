/*
 * Every request gets a file-backed store for the given directory and filename.
 */
using UnityEngine;

namespace Persistence
{
    public static class PersistenceManager
    {
		public static IPersistence<T> CreateData<T>(string directory, string filename) where T : class
		{
			return new FilePersistence<T>( directory, filename);
		}
    }
}
