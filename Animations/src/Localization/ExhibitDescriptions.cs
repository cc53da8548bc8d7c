/*
 * Loads exhibit descriptions from a tab-separated sheet whose header row names a language per
 * column, and looks them up by id. Import stores each row's translations in the shared Strings
 * asset under a key built from the id and name, and the description keeps that key. A landmark
 * group is matched by its prefab name first, then by the description id of an island under any of
 * its landmarks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Localization {
	[CreateAssetMenu()]
	public class ExhibitDescriptions : ScriptableObject {
		public Strings strings;
		public string uri;

		public List<ExhibitDescription> exhibitDescriptions;

		public ExhibitDescription GetExhibitDescription( string id) {
			return exhibitDescriptions.Find(x => x.id == id);
		}

		public ExhibitDescription GetExhibitDescriptionForLandmarkGroup( LandmarkGroup landmarkGroup) {
			ExhibitDescription ed = GetExhibitDescription(landmarkGroup.prefab.name);
			if (ed != null) return ed;

			// Landmarks are tried in list order, and the first one whose island has a known
			// description wins.
			foreach (Landmark landmark in landmarkGroup.landmarks) {
				Boundsi b = landmark.bounds;
				SerializedIsland island = Globals.simulator.levelLoader.serializedWorld.GetSerializedIslandIntersectingFlat(b);
				if( island == null || string.IsNullOrEmpty(island.exhibitDescriptionId)) continue;

				ExhibitDescription ed2 = GetExhibitDescription(island.exhibitDescriptionId);
				if (ed2 != null) return ed2;
			}
			return null;
		}

		public void Import(string tsv)
		{
			exhibitDescriptions.Clear();

			string[] lines = tsv.Split('\n');
			// A sheet with no rows after the header leaves the list empty, since it was already
			// cleared.
			if (lines.Length < 2) return;

			string[] langs = lines[0].Split('\t');
			for (int l = 0; l < langs.Length; l++)
				langs[l] = langs[l].Trim('\r', '\n');

			List<(string, string)> translations = new List<(string, string)>();

			for (int l = 0; l < lines.Length; l++)
			{
				string[] parts = lines[l].Split('\t');

				if (l == 0)
				{
					if (parts[0] == "Object ID") continue;
				}

				if(parts.Length < 3) continue;
		
				// For example, a row starting "12" and "Bridge" gives the id "LM_12" and the key
				// "LM_12_Bridge".
				string id = "LM_" + parts[0];
				string name = parts[1];
				string key = id + "_" + name;
				string type = parts[2];

				translations.Clear();
				// Translations start at column 2, so the type column is stored too, under the
				// language named in header column 2.
				for (int p = 2; p < parts.Length; p++)
				{
					translations.Add( (langs[p], parts[p].Trim('\r', '\n').Replace('¬','\n')));
				}

				ExhibitDescription exhibitDescription = GetExhibitDescription(id);
				if (exhibitDescription == null)
				{
					exhibitDescription = new ExhibitDescription(id);
					exhibitDescriptions.Add(exhibitDescription);
				}

				exhibitDescription.Set(name, key);

				strings.Set(key, translations);
				

			}
			
		}
	}
}
