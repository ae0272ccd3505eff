using System.Collections.Generic;

namespace AssemblyCSharp{
	/// <summary>
	/// One track of a chart: scores[0] is the note line, scores[1] the beat line.
	/// </summary>
	[System.Serializable]
	public class MusicItem{
		public int id;
		public float baseBeats;
		public List<string> scores;
	}
}
