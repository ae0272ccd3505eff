using System.Linq;

namespace AssemblyCSharp{
	/// <summary>
	/// The song charts, indexed by catalogue position (0..184), in the format NoteInfos.parseJson
	/// writes. The real charts are not part of this code, so every index holds the same short
	/// placeholder: short tiles, chords (a.b), a two-row and a four-row long tile whose beats
	/// fill its slots, at most six steps between ';'.
	/// </summary>
	public class SongData{
		const string chart = "{\"baseBpm\":116,\"musics\":[{\"id\":1,\"baseBeats\":0.25,\"scores\":[" +
			"\"c1[L],c1[L],g1[L],g1[L],a1[L],a1[L];g1[K],f1[L],f1[L],e1[L],e1[L],d1[L];(c1.e1)[L],c2[J],(g.b.d1)[L],g1[L],e1[L],c1[K]\"," +
			"\"U,U,U,U,U,U;c[L],e[L],U,U,U,U;U,c[L],e[L],g[L],c1[L],U\"]}]}";

		public string[] data = Enumerable.Repeat(chart, 185).ToArray();
	}
}
