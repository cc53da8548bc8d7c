/*
 * Holds one numbered conversation, whether it may repeat, and its lines, each pairing a position
 * with a string key.
 */
using System.Collections.Generic;

namespace Localization {
	[System.Serializable]
	public class Conversation {
		public int index = 0;
		public bool repeatable = false;

		[System.Serializable]
		public class Line {
			public int index;
			public string id;
		}

		public List<Line> lines;

		public Conversation( int index, bool repeatable) {
			this.index = index;
			this.repeatable = repeatable;

			lines = new List<Line>();
		}
	}
}
