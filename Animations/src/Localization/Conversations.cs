/*
 * Parses a tab-separated sheet into conversations and display names grouped by place and
 * character, and stores each line's English text in the shared Strings asset under an MD5 key.
 * Import clears both lists, then walks the rows: it registers the first display name for each
 * place and character, creates a conversation the first time its index appears, and appends the
 * line. GetConversation and GetConversations read the lists back, the latter ordered by
 * conversation index.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Localization {
	public class Conversations : ScriptableObject {
		public Strings strings;

		[System.Serializable]
		private class ConversationByPlaceAndCharacter {
			public string place;
			public string character;
			public Conversation conversation;
		}
		[SerializeField]
		List<ConversationByPlaceAndCharacter> conversations;

		[System.Serializable]
		private class DisplayNameByPlaceAndCharacter {
			public string place;
			public string character;
			public string displayName;
		}
		[SerializeField]
		List<DisplayNameByPlaceAndCharacter> displayNames;

		public string GetDisplayName( string place, string character) {
			// The lookup matches place and character; Import stores the first name seen for each
			// place and character.
			DisplayNameByPlaceAndCharacter d = displayNames.Find(x => x.place == place && x.character == character);
			if( d == null) return null;

			return d.displayName;
		}

		public Conversation GetConversation( string place, string character, int index) {
			// The null-conditional index check skips entries that have no conversation instead of
			// throwing.
			ConversationByPlaceAndCharacter d = conversations.Find(x => (x.place == place && x.character == character && x.conversation?.index == index));
			if (d == null) return null;

			return d.conversation;
		}

		public List<Conversation> GetConversations( string place, string character) {
			List<Conversation> c = new List<Conversation>();
			List<ConversationByPlaceAndCharacter> cs = conversations.FindAll(x => (x.place == place && x.character == character));
			foreach (ConversationByPlaceAndCharacter cp in cs) {
				c.Add(cp.conversation);
			}

			// Orders by ascending index; for indexes 3 and 1 the comparer returns 2, so 1 comes
			// first.
			c.Sort((x, y) => x.index - y.index);

			return c;
		}


		public void Import( string tsv) {
			conversations.Clear();
			displayNames.Clear();

			string[] lines = tsv.Split('\n');
			for( int l = 0; l < lines.Length; l++) {
				string[] parts = lines[l].TrimEnd('\r').Split('\t');

				if( l == 0) {
					// Only the first row is checked for a header, and it is skipped when its first
					// cell is "Character".
					if( parts[0] == "Character") continue;
				}

				// Rows with fewer than nine columns, such as a trailing empty line, are skipped;
				// columns 3, 6 and 7 are never read.
				if (parts.Length < 9) continue;

				string character = parts[0];
				string name = parts[1];
				string place = parts[2];

				int conversationIndex = int.Parse(parts[4]);
				int lineIndex = int.Parse(parts[5]);

				string content = parts[8];
				// The tenth column is optional, and a missing cell or "0" means not repeatable;
				// only a conversation's first row sets this flag.
				bool repeatable = parts.Length > 9 && parts[9] != "0";

				if (!string.IsNullOrEmpty(name)) {
					if( displayNames.Find(x=>x.place == place && x.character == character) == null) {
						displayNames.Add(new DisplayNameByPlaceAndCharacter() {
							place = place,
							character = character,
							displayName = name
						});
					}
				}

				Conversation conversation = GetConversation(place, character, conversationIndex);
				if ( conversation == null) {
					conversation = new Conversation( conversationIndex, repeatable);
					conversations.Add(new ConversationByPlaceAndCharacter() {
						place = place,
						character = character,
						conversation = conversation
					});
				}

				// The key depends only on place, character and both indexes, so re-importing the
				// same sheet yields the same keys.
				string md5 = Hash( place, character, conversationIndex, lineIndex);

				strings.Set(md5, new List<(string, string)>() {( "en", content)});

				conversation.lines.Add(new Conversation.Line() {
					id = md5,
					index = lineIndex
				});
				// Sorting after each add keeps lines in index order even when rows arrive out of
				// order.
				conversation.lines.Sort((x, y) => x.index - y.index);

			}

		}

		static string Hash( string place, string character, int conversationIndex, int lineIndex) {
			// For example "dock,cat,2,5" is hashed as UTF-8, and each of the 16 hash bytes becomes
			// two lowercase hex digits, giving 32 characters.
			string iform = string.Join(",", new string[] { place, character, conversationIndex.ToString(), lineIndex.ToString() });

			StringBuilder sb = new StringBuilder();
			byte[] hash = new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(iform));
			for (int i = 0; i < hash.Length; i++) {
				sb.Append(hash[i].ToString("x2"));
			}

			return sb.ToString();
		}
	}
}
