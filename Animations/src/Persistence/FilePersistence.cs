using System.IO;
using UnityEngine;
using System;

namespace Persistence
{
	public class FilePersistence<T> : IPersistence<T> where T : class
	{
		string directory;
		string path;

		T data;
		bool isDirty;

		public FilePersistence( string directory, string filename)
		{
			this.directory = directory;
			path = Path.Combine( directory, filename);
		}

		public void Save( T value, Action<bool> saveCallback)
		{
			// A plain file sitting at the directory path would block CreateDirectory, so it is
			// removed first.
			if( File.Exists(directory))
			{
				File.Delete(directory);
			}
			if( !Directory.Exists(directory))
			{
				Directory.CreateDirectory( directory);
			}
			try
			{
				// Minify profile as it's being saved.
				if( value is ProfileSaveSlot)
				{
					(value as ProfileSaveSlot).profile.Minify();
				}

				// The profile is minified only for the duration of serialization, so the JSON
				// holds the compact form.
				string json = JsonUtility.ToJson( value);

				// The value is maxified again after serializing, to make sure it's ready to use at any point after.
				if( value is ProfileSaveSlot)
				{
					(value as ProfileSaveSlot).profile.Maxify(false);
				}

				File.WriteAllText( path, json);
				// The cached copy is the same object that was saved; it is not re-read from disk.
				data = value;

				// Return OK to the callback. Nothing to return but the fact that the save proceeded.
				if( !(saveCallback is null))
				{
					saveCallback( true);
				}
			}
			catch(System.Exception ex)
			{
				// Return FAIL to the callback.
				if( !(saveCallback is null))
				{
					saveCallback( false);
				}
			}
		}

		/// <summary>
		/// The callback takes (cloud, local); this class only ever fills the second argument.
		/// </summary>
		public void Load( Action<T, T> loadCallback)
		{
			// Local save doesn't exist. Return NULLS for both copies, as we have no CLOUD
			// backup of values here.
			if( !File.Exists( path))
			{
				loadCallback( null, null);
				return;
			}
			
			try
			{
				string json = File.ReadAllText( path);
				// Any file name containing "save" is passed through SaveUpdater before parsing, so
				// older save layouts load.
				if( path.Contains( "save"))
				{
					json = SaveUpdater.Update(json);
				}

				// On a parse failure the catch reports (null, null), which callers treat the same
				// as a missing file.
				data = JsonUtility.FromJson<T>(json);

				// When loading, make sure you maxify profiles after loading. This is what fills islands
				// and contributions back up!
				if( data is ProfileSaveSlot)
				{
		            (data as ProfileSaveSlot).profile.Maxify(true);
				}

				// Return the DATA as THIS copy. Nothing for the CLOUD copy.
				loadCallback( null, data);

			}
			catch(System.Exception ex)
			{
				UnityEngine.Debug.Log("FilePersistence Load Fail");
				loadCallback( null, null);
			}
		}

		public void Delete( Action<bool> deleteCallback)
		{
			// If the file doesn't exist, we cannot delete it. Return FAIL to callback.
			if( !File.Exists(path))
			{
				if( !(deleteCallback is null))
				{
					deleteCallback( false);
				}
				return;
			}
			try
			{
				File.Delete( path);
			}
			catch(System.Exception ex)
			{
				// Return FAIL to the callback if an exception occurs on delete.
				if( !(deleteCallback is null))
				{
					deleteCallback( false);
				}
				return;
			}

			// Return SUCCESS to the callback. 
			if( !(deleteCallback is null))
			{
				deleteCallback( true);
			}

		}

		/// <summary>
		/// This returns the cached object unless MarkDirty was called, in which case the file is
		/// re-read and re-maxified.
		/// </summary>
		public T Get()
		{
			if( isDirty)
			{
				// isDirty is cleared once the file has been re-read, so later calls return the
				// cached object.
				string json = File.ReadAllText( path);
				if( path.Contains( "save"))
				{
					json = SaveUpdater.Update(json);
				}

				data = JsonUtility.FromJson<T>(json);

				// Get data is also the static reference returned when accessing profiles in game, making it
				// another point where we want to run maxify.
				if( data is ProfileSaveSlot)
				{
		            (data as ProfileSaveSlot).profile.Maxify(true);
				}
				isDirty = false;
			}
			return data;
		}

		public void MarkDirty()
		{
			isDirty = true;
		}
	}
}
