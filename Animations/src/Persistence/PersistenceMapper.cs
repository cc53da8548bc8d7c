using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;

using Profiles;

namespace Persistence
{
    public class PersistenceMapper : MonoBehaviour
    {
		// This class manages the DATA layer objects, generally in the same way that the NAVIGATION manager
		// manages the NAVIGATION layer (it's the thing that passes stuff to it and creates it when it needs
		// to). It is the layer that manages saving strategy.
		#region Variables
		static IPersistence<Metadata> localMetadata;
		static Metadata cloudMetadata;

		static Dictionary<uint, IPersistence<ProfileSaveSlot>> localProfiles;
		static Dictionary<uint, IPersistence<ProfileSaveSlot>> cloudProfiles = new Dictionary<uint, IPersistence<ProfileSaveSlot>>();
		static bool hasMetadata;

		public static bool hasSavedOnce;
		#endregion

		#region PID (?)
		/// <summary>
		/// Profile folders are named by slot id under this directory, e.g.
		/// "&lt;persistentDataPath&gt;/12345/save".
		/// </summary>
		public static string SaveDirectory()
		{
			return Application.persistentDataPath + "/";
		}

		public static uint GetNewUniqueIDForSlot()
		{
			// The hash of the time, device name and a random value is cast to uint; uniqueness is
			// probable, not guaranteed.
			return (uint)(Animator.StringToHash( DateTime.Now.ToString() + SystemInfo.deviceName + UnityEngine.Random.value.ToString()));
		}
		#endregion

		#region Metadata
		static System.Action bindCallback;

		// First for metadata - finds local first, then uses it for cloud load as well.
		public static void BindMetaData( System.Action callback)
		{
			bindCallback = callback;

			localMetadata = PersistenceManager.CreateData<Metadata>( Application.persistentDataPath, "metadata");
			localMetadata.Load( GotLocalMetaData);
		}

		public static void GotLocalMetaData( Metadata cloudMeta, Metadata localMeta)
		{
			// Make new meta in the event of a delete.
			if( localMeta == null)
			{
				PMLog("GotLocalMetaData was null - making a new one");
				// A missing or unreadable metadata file is replaced by a fresh one and written
				// straight away.
				localMeta = new Metadata( DateTime.UtcNow.Ticks, 10);
				localMetadata.Save( localMeta, null);
			}
			else
			{
				PMLog("GotLocalMetaData found local data");
			}

			// Return back to simulator load - LOCAL metadata is now in.
			hasMetadata = true;
			bindCallback();
			// The callback is cleared so that a later metadata load cannot fire the same
			// continuation twice.
			bindCallback = null;
		}

		public static Metadata GetMetadata()
		{
			if( hasMetadata)
			{
				return localMetadata.Get();
			}
			Debug.LogError("GetMetadata returned no Metadata");
			return null;
		}

		/// <summary>
		/// slotId is not used; the whole metadata object is written.
		/// </summary>
		public static void SaveMetadata( Metadata data, uint slotId)
		{
			localMetadata.Save( data, null);
		}

		// Making sure the data in metadata is still accurate to the profile we're changing.
		static void UpdateMetadata( Profiles.Profile profile)
		{
			if( profile == null)
			{
				Debug.Log("UpdateMetadata called with a null profile");
				return;
			}

			// This is a test to make sure UpdateMetadata isn't called using a dummy profile.
			if( profile.slotUniqueID == 0)
			{
				Debug.Log("UpdateMetadata called with dummy profile. Why?");
				return;
			}

			// Replace the metadata entry of this profile.
			Metadata md = localMetadata.Get();
			if( md != null)
			{
				if( md.dataList != null)
				{
					for( int x = 0; x < md.dataList.Count; x++)
					{
						if( profile.slotUniqueID == md.dataList[x].slotUniqueID)
						{
							// The entry is rebuilt from the profile, and index is copied from
							// saveIndex so that metadata tracks the archive count.
							ProfileData newpd = new ProfileData(profile)
							{
								index = profile.saveIndex
							};
							md.dataList[x] = newpd;
						}
					}
				}
			}
		}

		static void DeleteFromMetadata( uint slotId)
		{
			// Remove the metadata entry of this profile.
			Metadata md = localMetadata.Get();
			if( md != null)
			{
				if( md.dataList != null)
				{
					for( int x = 0; x < md.dataList.Count; x++)
					{
						if( slotId == md.dataList[x].slotUniqueID)
						{
							// Only the first matching entry is removed; the early return also
							// avoids indexing past the shrunk list.
							md.dataList.Remove( md.dataList[x]);
							return;
						}
					}
				}
			}
		}
		#endregion

		#region Profiles
		/// <summary>
		/// This always reports not busy.
		/// </summary>
		public static bool IsSaveBusy()
		{
			bool busy = false;

			return busy;
		}

		// State for create / load.
		static Action<ProfileSaveSlot> profileCallback;
		static uint profileSlotId;
		static IPersistence<ProfileSaveSlot> profileSaveSlotCreated;
		static Profiles.Profile profileLoaded;
		static bool cacheGrab;
		static bool forceLocalProfile;
		static uint savedCallbackSlotId;
		static ProfileSaveSlot savedProfileSlot;
		static Profiles.Profile savedProfile;
		static Archive savedArchive;
		static bool saveCopyToArchive;

		/// <summary>
		/// A slot that is already registered is returned from its cache without touching disk.
		/// </summary>
		public static void CreateOrLoadProfile( uint slotId, Action<ProfileSaveSlot> profileReceived, bool freshCreate = false)
		{
			PMLog("PersistenceMapper CreateProfile " + SaveDirectory() + slotId + " freshCreate=" + freshCreate);

			if( localProfiles == null)
			{
				localProfiles = new Dictionary<uint, IPersistence<ProfileSaveSlot>>();
			}

			// Not null.
			if( localProfiles.Count > 0)
			{
				foreach( KeyValuePair<uint, IPersistence<ProfileSaveSlot>> vkp in localProfiles)
				{
					if( vkp.Key == slotId)
					{
						PMLog("Profile FOUND in localProfiles");
						profileReceived( vkp.Value.Get());
						return;
					}
				}
			}

			PMLog("Local profile not found - creating or loading from file persistence");

			// Handle callbacks for when profile received.
			profileSlotId = slotId;
			profileCallback = profileReceived;

			// Create or load locally.
			profileSaveSlotCreated = PersistenceManager.CreateData<ProfileSaveSlot>( SaveDirectory() + slotId, "save");
			profileSaveSlotCreated.Load( GotLocalProfile);
		}

		// Receives the local profile. Creates it and its metadata entry if there is none.
		public static void GotLocalProfile( ProfileSaveSlot cprofile, ProfileSaveSlot lprofile)
		{
			// Profile not found.
			if( lprofile == null)
			{
				// Internal creation of new profile, with no metadata creator. Metadata is created next when saved.
				ProfileSaveSlot psDef = new ProfileSaveSlot(profileSlotId);

				// Metadata does have to be set for the newly created profile at this location. Entry is saved new.
				Metadata md = localMetadata.Get();
				ProfileData pd = new ProfileData( psDef.profile);

				PMLog("GotProfile " + pd.slotUniqueID);

				// This needs the metadata already loaded; md.dataList is not null-checked here.
				md.dataList.Add( pd);


				// Save the returned default state as the save file for the profile.
				lprofile = psDef;

				// The metadata file is written only after this profile save completes, in
				// SavedLocalProfileCallback.
				profileSaveSlotCreated.Save( lprofile, SavedLocalProfileCallback);
			}

			// Store local profile for use in simulator read / write.
			localProfiles.Add( profileSlotId, profileSaveSlotCreated);

			// Return the profile to the simulator.
			profileCallback( lprofile);
			profileCallback = null;
		}

		public static void SavedLocalProfileCallback( bool success)
		{
			// After any local profile save, the in-memory metadata is written, whether or not the
			// save succeeded.
			Metadata md = localMetadata.Get();
			localMetadata.Save( md, null);
		}

		public static void PreloadForceLocal()
		{
			forceLocalProfile = true;
		}

		public static void GotCloudProfile( ProfileSaveSlot cprofile, ProfileSaveSlot lprofile)
		{
			ProfileSaveSlot psRes = cprofile;

			// Pick the LOCAL profile when there is no CLOUD profile, or when the local profile is forced.
			if( cprofile is null || (forceLocalProfile == true && !(lprofile is null)))
			{
				psRes = lprofile;
			}

			// Make sure we don't do any subsequent logic.
			forceLocalProfile = false;

			if( cloudMetadata == null || cloudMetadata.dataList == null)
			{
				profileCallback( psRes);
				profileCallback = null;
				PMLog("TODO: Figure out a proper fix for finishing too quickly.");
				return;
			}

			// If the callback receives a null profile, there was no profile in the cloud, and you will now need to create
			// a new ProfileSaveSlot to save.
			if( psRes == null)
			{
				Debug.Log("GotCloudProfile returned with null data");

				// Internal creation of new profile, with no metadata creator. Metadata is created next when saved.
				ProfileSaveSlot psDef = new ProfileSaveSlot(profileSlotId);

				ProfileData pd = new ProfileData( psDef.profile);

				cloudMetadata.dataList.Add( pd);

				// Save the returned default state as the save file for the profile.
				psRes = psDef;

				savedCallbackSlotId = profileSlotId;
				profileSaveSlotCreated.Save( psRes, SavedCloudProfileCallback);
			}

			// Store profile for use in simulator read / write.
			cloudProfiles.Add( profileSlotId, profileSaveSlotCreated);

			// Has the effect of kicking off the simulator
			profileCallback( psRes);
			profileCallback = null;

			
			PMLog("Finished GotCloudProfile");
		}

		public static void ReloadedCloudProfile( ProfileSaveSlot cprofile, ProfileSaveSlot lprofile)
		{
			ProfileSaveSlot psRes = cprofile;

			// Without a cloud value, fall back to the local one.
			if( cprofile == null)
			{
				psRes = lprofile;
			}

			// Has the effect of kicking off the simulator
			profileCallback( psRes);
			profileCallback = null;

			PMLog("Finished ReloadedCloudProfile");
		}

		public static void SavedCloudProfileCallback(bool success)
		{
			Debug.Log("SavedCloudProfileCallback before save");
			SaveMetadata( cloudMetadata, savedCallbackSlotId);

		}

		
		// Saving profiles. Only Local file save is critical.
		public static void SaveProfile( Profiles.Profile profile, Archive archive, bool sync, Camera cam, bool copyToArchive)
		{
			// Saving with slot id 0 is rejected; UpdateMetadata would ignore such a profile too.
			if( profile.slotUniqueID == 0)
			{
				Debug.LogError("ERROR: A profile with 0 slotID is being saved\n" + StackTraceUtility.ExtractStackTrace().ToString());
				return;
			}

			hasSavedOnce = true;

			// The slot must already be loaded through CreateOrLoadProfile, or this indexer throws.
			ProfileSaveSlot psFinal = localProfiles[profile.slotUniqueID].Get();

			// Set the class save to the profile we received. This is where the save actually is.
			psFinal.profile = profile;

			// Copy current save to archive if navigating to a new simulator instance.
			if( copyToArchive)
			{
				// The archive takes the current saveIndex, e.g. index 3 copies "save" to "save_3"
				// and "save.jpg" to "save_3.jpg" before saveIndex becomes 4.
				string path = SaveDirectory() + profile.slotUniqueID + "/save";
				string index = (profile.saveIndex).ToString();

				// This copy runs before the new save is written, so the archive holds the previous
				// on-disk state.
				System.IO.File.Copy( path, path + "_" + index, true);

				string thumbPath = path + ".jpg";
				string thumbArchivePath = path + "_" + index + ".jpg";

				if( File.Exists(thumbPath))
				{
					File.Copy( thumbPath, thumbArchivePath, true);
				}

				archive.SetProfile( profile);
				psFinal.archive = archive;

				profile.saveIndex += 1;
			}

			// Update metadata.
			UpdateMetadata( profile);

			localProfiles[profile.slotUniqueID].Save( psFinal, SavedLocalProfileCallback);
		}

		public static void DuplicatedProfile(bool success)
		{
			cloudProfiles[savedProfileSlot.profile.slotUniqueID].Save( savedProfileSlot, SavedCloudProfileCallback);
		}

		// DELETING PROFILES
		public static void DeleteProfile( uint slotId)
		{
			PMLog("DeleteProfile " + slotId);

			// Retrieve profile data object from metadata.
			ProfileData profileData = null;
			// If several entries share the id, the last one wins.
			foreach( ProfileData prof in GetMetadata().dataList)
			{
				if( prof.slotUniqueID == slotId)
				{
					profileData = prof;
				}
			}

			// Profile for this slot ID was not found. It doesn't exist. Use SaveProfile to create one.
			if( profileData == null)
			{
				return;
			}

			// Make sure that we don't do any local saving, so when we delete, nothing else is overwriting what we delete.
			int newIndexer = profileData.index;
			// The metadata entry and cache are dropped before the files are deleted, and the
			// metadata is saved last so that the index no longer lists the slot.
			DeleteFromMetadata( slotId);
			if( localProfiles.ContainsKey(slotId))
			{
				localProfiles.Remove( slotId);
			}

			// Remove local save file.
			Debug.Log("DeleteProfile before save LOCAL");
			// The whole slot folder is deleted recursively, including the archives and thumbnails;
			// this throws if the folder is missing.
			Directory.Delete(SaveDirectory() + slotId, true);
			SaveMetadata( localMetadata.Get(), slotId);
		}

		// FALLBACK LOADING
		
		static Action<bool> profileLoadedCallback;
		static IPersistence<Profiles.Profile> fallbackSelected;

		/// <summary>
		/// This rolls back by overwriting "save" with "save_&lt;archiveIndex&gt;"; the archive file
		/// itself is kept.
		/// </summary>
		public static void LoadFallbackProfile( uint slotId, int archiveIndex, Action<bool> loadedCallback)
		{
			Debug.Log("LoadFallbackProfile " + SaveDirectory() + slotId);

			string path = SaveDirectory() + slotId + "/save_" + archiveIndex;

			if( !File.Exists(path))
			{
				Debug.LogError("Archive profile path bad: " + path);
				loadedCallback( false);
				return;
			}
	
			File.Copy( path, SaveDirectory() + slotId + "/save", true);

			// Find all in localprofiles with this profile, and mark them to be reloaded.
			foreach( KeyValuePair<uint, IPersistence<ProfileSaveSlot>> vkp in localProfiles)
			{
				if( vkp.Key == slotId)
				{
					PMLog("Found profile needed for fallback");
					// Marking the slot dirty makes the next Get re-read the restored file instead
					// of returning the cached profile.
					vkp.Value.MarkDirty();

					// The restored save carries an older saveIndex, so it takes the newest index
					// from metadata to keep later archives from overwriting existing ones.
					ProfileSaveSlot psf = vkp.Value.Get();
					foreach( ProfileData pd in localMetadata.Get().dataList)
					{
						if( pd.slotUniqueID == slotId)
						{
							psf.profile.saveIndex = pd.index;
						}
					}
					UpdateMetadata( psf.profile);
					vkp.Value.Save( psf, SavedLocalProfileCallback);
				}
			}

			loadedCallback( true);
		}


		public static void GotFallbackCloudProfile( Profiles.Profile cprofile, Profiles.Profile lprofile)
		{
			Profiles.Profile psRes = cprofile;

			if( cprofile == null)
			{
				psRes = lprofile;
			}

			psRes.RebuildIslandsVisitedUnique();

			ProfileSaveSlot psf = cloudProfiles[profileSlotId].Get();
			// After a rollback, saveIndex is reset to the archive count so that new archives do
			// not overwrite existing ones.
			psRes.saveIndex = psf.archive.profileList.Count;
			psf.profile = psRes;

			cloudProfiles[profileSlotId].Save( psf, SavedFallbackReplacement);

			// We have to have this profile found in metadata by now, because we found it when
			// we were loading the possible profiles.
			UpdateMetadata( psRes);
			SaveMetadata( cloudMetadata, profileSlotId);

			PMLog("Finished GotFallbackCloudProfile");
		}

		public static void SavedFallbackReplacement(bool success)
		{
			profileLoadedCallback( true);
			profileLoadedCallback = null;

			PMLog("Finished SavedFallbackReplacement");
		}

		public static void ResolveConflict( uint slotId, bool local, Action<uint, bool> callback)
		{
			resolveConflictCallback = callback;
			resolveSlotId = slotId;
		}



		static Action<uint, bool> resolveConflictCallback;
		static uint resolveSlotId;
		static int resolveBackupIndex;


		public static void CopyLocalProfileUp( string cloudJson, string localJson)
		{
			AppleDebug.instance?.LogCloudData("CopyLocalProfileUp Callback " + resolveSlotId);

			// An empty local JSON means there is no local copy, so the conflict is reported as
			// unresolved.
			if( localJson.Equals(""))
			{
				UnityEngine.Debug.LogError("Chose local for conflict, but it's missing");
				resolveConflictCallback( resolveSlotId, false);
				resolveConflictCallback = null;
				return;
			}

			Debug.Log("CopyLocalProfileUp before save");

			ProfileSaveSlot localData = JsonUtility.FromJson<ProfileSaveSlot>( localJson);

			cacheGrab = false;

			UpdateMetadata( localData.profile);
			SaveMetadata( cloudMetadata, resolveSlotId);

			// Begin merge backup to cloud.
			CloudKitQueue.AddToBinaryCopyToQueue( localData.slotId + "thumb", null);
			resolveBackupIndex = localData.profile.saveIndex;
			CloudKitQueue.WaitForEmptyQueue( ResolveConflictDoneChoseLocal);
		}

		static void ResolveConflictDoneChoseLocal()
		{
			resolveConflictCallback( resolveSlotId, true);
			resolveConflictCallback = null;

			// Archives 0 to saveIndex-1 are queued only after the main copy queue drains.
			for( int x = 0; x < resolveBackupIndex; x++)
			{
				CloudKitQueue.AddToJsonCopyToQueue( resolveSlotId + "save_" + x, null);
				CloudKitQueue.AddToBinaryCopyToQueue( resolveSlotId + "thumb_" + x, null);
			}
		}

		static void ResolveConflictDoneChoseCloud()
		{
			resolveConflictCallback( resolveSlotId, true);
			resolveConflictCallback = null;
		}
		#endregion

		static void PMLog( string log)
		{
			Debug.Log( "<color=purple>PersistentManager:</color> " + log);
		}
	}
}
