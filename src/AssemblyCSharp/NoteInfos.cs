/*
 * Turns a hard-coded song, stored as a table of note-number strings, into JSON text with one music
 * entry whose scores array holds two strings. parseJson builds the number-to-note-name dictionary
 * and passes it to parseToNormalFormat. That method walks the song table in order and calls
 * parseCommas on each entry, or on each hyphen piece of an entry. Each entry becomes one note
 * token, and a second string gets one "U" per entry with the same separators. The result is logged
 * and returned; the conversion neither reads nor writes the public fields.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AssemblyCSharp{
	[System.Serializable]
	public class NoteInfos{
		/// <summary>
		/// Public fields shaped like the top level of the JSON text that parseToNormalFormat
		/// writes; no method in this class assigns them.
		/// </summary>
		public int baseBpm;
		public MusicItem[] musics;

		/// <summary>
		/// Each entry is one step of the song: a single number, several numbers joined by commas,
		/// or comma groups joined by a hyphen. Every number must be a key of the dictionary built
		/// in parseJson, or the conversion throws.
		/// </summary>
		private string[] song = {"44","44","44","44","20,27,36","42","20","41","20","41","39","41","22,29,34,37",
			"22","22","22","41","41","44","42","18,30,34,37","42","41","41","37","37","39","39","20,27,32,36","20","20","20","39","37",
			"39","37","15,30,34,41","15","39","39","37","34","37","34","18,22,25,37","18","30,37","34","37","34","37","34",
			"22,25,39","34","34","22","22","22","24,36,39","24","25,37,41","25","25","25",

			"44","44","44","44","20,27,36,39","44","42","42","41","20","39","41",
			"22,25,29","37","22","37","41","41","44","42","18,25,30","42","41","41","37","37","39","18","20,27,32,36","20","20","20","39",
			"37","39","37","15,30,34,41","15","39","15","25,37","37","25","34","18,25,30,37","18","18","18","37","34","37","34",
			"10,25,29,39","34","34","10","10","10","12,32,36,39","12","13,32,37,41","13","13","13",

			"44","44","44","46","8,24,36,39","44","44","44","46","44","41","8","10,17,25","10","10","10","41","41","44","34,37,42",
			"6,13,22","42","41","41","18,37","37","39","18","8,24,32,36","8","32","20","39","39","41","42","3,30,34,41","3","39","37","18",
			"34","25","37","6","30,34","13,37","34","22,37","34","6,37","34","10,37","34","17","10","29,41","29","12,27,32,39","37","1,29,32,37","1","32,44","34,46","20","20","32,44",
			"32,44","8","8","15","15","24,27,39","29,41","15,30,42","29,41","10","10","17,32,44","30,42","25","25","10,29,41","25,37","6",
			"25","13,32","34,37","22,32,37","30,37","13,29","25","8,27,32","8","27,39","27,39","24,27,39","27,39","29,41","30,42","3,30,34,41",
			"3","10,27,39","25,37","18","34","3","25","6,13","25","22,37","25,37","18","25,34","6","25","8","27","27,39","29,41","20","27,39","24","29,37","1","32",

			"44","46","25,29","32","20,44","44","8","32","20","32","24,27,39","41","20,42","41",
			"10","34","17,44","42","25","41","10","34,37","6","25","22","32,37","13","30","18,29","27","8","27","24,39","39","20,39","39","15,41","42","3,34,37,41","3",
			"10,39","37","18","34","3","3","6,13,18","6","25","25,30,34,37","18","25","6,18","25","8,20","27","39","39","8","36","8","25,29,32,37","1,13","25","17","25,29,32",
			"20","25","13","25","8,32,36,39","8","8","8","6,30,34,37","6","8,32,36,39","8","13,37,41","13","29","13","44","44","13,44","44","8,36","44","20,42","42","24,41","39","20,41",
			"20","10","10","17","34","25,41","41","17,44","42","18","42","25,41","41","34,37","37","25,39","25","20","20","27","20","32,39","39","20,39","41","15","39","22","34",
			"30,37","37","22,37","37","6","6","13","34","22,37","34","13,37","13","10,25,29,37","10","17","17","25","25","12,36,39","12","13,37,41","13","29","44","20,44","44",
			"25,44","44","8","8","15","42","24,41","39","15,41","15","10","10","17","41","25,41","41","17,44","42","6","42","13,41","37","22,42","41","13,39","13",
			"8","8","15","15","24,39","24","15,39","15","15,30,34,41","15","27,39","27","25,37","25,37","22,34","22","6,22","25","13","34","22,37","34","13,37","34",
			"10,39","34","17,34","17","25","25","12,32,36,39","12","13,37,41","13",

			"1","32,44","25,32,44","32,44","20,32,44","34,46","8","32","20,32,44","32,44","27,34,46","32,44","20,34,46","20","10","10","17","37","22,25,49","46","10,44","37,46,49",
			"6,13","46","18,46","46","22,42,49","46","18,42,49","18","8,15","8","20,39","51","24,48,51","39,48,51","20,48,51","41,46,53","3","39,42,51","15","46","18,37,49","46","15,22,42","37",
			"6,13","37","18,42","37,46,49","22","37,42,46","18,25","37","8","39","44","8,48,51","41,48,53","8","8,48,51","8","1,37,44,49","1","13","32,41,44","25,41,46","25",
			"20,44","32,39,44","8,3","3","8","15","20,36,39","29,36,41","18,32,42","29,41","10","29","32,44",
			"30,42","25","29,41","10,17","25,34,37","6","25","30-34","37-42","22,30,46-49","54-58","6,13,61-58","54-49","8,56,60","8",
			"27,36,39","27,36,39","8,36,39","27,36,39","8,29,41","30,42","29,37,41-3","3","27,34,39",

			"25,34,37","15,18,22","25,34,37","3,25-30","34-37","6,34,37","6","25,34,37","27,34,39","18,22",
			"25,34,37","6,18,25","30,34","8,25,37","30,34","27,39","29,36,41","24","27,32,39","8,20,27-30","32-36","1,32,37","1","32,44","37,41,46","25,29",

			"32","20,44","32,39,44","8","32","20","27","24,36,39","29,41","20,30,42","29,37,41",
			"10","29","32,44","30,37,42","22,25","29,37,41","10","25,34,37","6","25","30","25,32","18,22",
			"25","6,29,34","25","8,27,32","8","27,36,39","27,36,39","24,36,39","27,36,39","20,29,41","30,42","3,34,41","15","27,34,39",
			"25,30,37","18,22","25,34,37","3","25","6","25","25,34,37","25,34,37","18,22","25,34,37","6","25","8","27","27,32,36,39",
			"27,32,36,39","20,24","32,36","8","29,32,37"};


		public NoteInfos(){
			
		}

		/// <summary>
		/// Builds a lookup from note numbers 1 to 61 to the note names used in the output, then
		/// converts the song with it. The dictionary is rebuilt on every call, and each key is
		/// added once, so Add does not throw.
		/// </summary>
		public string parseJson(){	
			Dictionary<int,string > map = new Dictionary<int,string>();			
			map.Add (1, "C-1");
			map.Add (2, "#c");
			map.Add (3, "D-1");
			map.Add (4, "#d");
			map.Add (5, "E-1");
			map.Add (6, "F-1");
			map.Add (7, "#F-1");
			map.Add (8, "G-1");
			map.Add (9, "#G-1");
			map.Add (10, "A-1");
			map.Add (11, "#a");
			map.Add (12, "B-1");

			map.Add (13, "c");
			map.Add (14, "c1");
			map.Add (15, "d");
			map.Add (16, "#d");
			map.Add (17, "e");
			map.Add (18, "f");
			map.Add (19, "#f");
			map.Add (20, "g");

			map.Add (21, "#g");			
			map.Add (22, "a");
			map.Add (23, "#A-1");
			map.Add (24, "b");

			map.Add (25, "c1");
			map.Add (26, "#c1");
			map.Add (27, "d1");
			map.Add (28, "#d1");
			map.Add (29, "e1");
			map.Add (30, "f1");
			map.Add (31, "#f1");
			map.Add (32, "g1");

			map.Add (33, "#g1");
			map.Add (34, "a1");
			map.Add (35, "#a1");
			map.Add (36, "b1");

			map.Add (37, "c2");
			map.Add (38, "#c2");
			map.Add (39, "d2");
			map.Add (40, "#d2");
			map.Add (41, "e2");
			map.Add (42, "f2");
			map.Add (43, "#f2");
			map.Add (44, "g2");

			map.Add (45, "#g2");
			map.Add (46, "a2");
			map.Add (47, "#a2");
			map.Add (48, "b2");

			map.Add (49, "c3");
			map.Add (50, "#c3");
			map.Add (51, "d3");
			map.Add (52, "#d3");
			map.Add (53, "e3");
			map.Add (54, "f3");
			map.Add (55, "#f3");
			map.Add (56, "g3");

			map.Add (57, "#g3");
			map.Add (58, "a3");
			map.Add (59, "#a3");
			map.Add (60, "b3");

			map.Add (61, "c4");

			return parseToNormalFormat (map);
		}

		/// <summary>
		/// Produces the JSON text. Each song entry is emitted as a note token ending in "[L]",
		/// followed by a separator chosen by the counter k. res1 receives "U" with the same
		/// separator, so both strings hold one item per entry.
		/// </summary>
		public string parseToNormalFormat(Dictionary<int,string> map){
			int len = song.Length;
			string res = string.Empty;
			string res1 = string.Empty;
			// Counts entries within the current group of six; it starts at 1 so that the sixth
			// entry is the first to close a group.
			int k = 1;
			for (int i = 0; i < len; i++) {				
				string input = song [i];
				bool isLast = (i == len - 1);
				// size of text just 1.
				if (input.IndexOf ('-') == -1) {
					bool sizeBiggerThan1 = false;
					// For "20,27,36", parseCommas returns "g.d1.b1" and reports more than one
					// note, so the token becomes "(g.d1.b1)[L]". For "44" it returns "g2", and the
					// token is "g2[L]".
					string outPut = parseCommas (input, map, out sizeBiggerThan1);
					// button will play more than 1 note.
					if (sizeBiggerThan1) {
						res += "(" + outPut + ")[L]";
					} else {
						// play 1 button
						res += outPut + "[L]";
					}
				} else {
					// A hyphen entry is split into pieces and each piece is converted, with a
					// tilde after the first piece only. For "22,30,46-49" the pieces give
					// "a.f1.a2" and "c3", so the token is "(a.f1.a2~c3)[L]". The note-count flag
					// is ignored because this token is always bracketed.
					string[] src = input.Split(new char[]{'-'});
					int j = 0;
					string tempText = string.Empty;
					foreach (string txt in src) {						
						bool ignoreAreg = false;						
						tempText += parseCommas (txt, map, out ignoreAreg);
						// add tilde to split in the middle
						if (j == 0) {
							tempText += "~";
						}
						j++;
					}
					res += "(" + tempText + ")[L]";
				}

				// After the sixth entry of a group, a semicolon is written and k is set to 0,
				// which the increment below turns back to 1. The first seven tokens therefore read
				// t1,t2,t3,t4,t5,t6;t7. The last entry gets no separator unless it falls on a
				// sixth position.
				if (k == 6) {
					res += ";";
					res1 += "U;";
					k = 0;
				} else if(!isLast){
					res += ",";
					res1 += "U,";
				}else{
					res1 += "U";
				}
				k++;
			}
			// The two strings become the two elements of the scores array, each wrapped in quotes.
			string baseData = "\"" + res + "\"" +
				",\"" + res1 + "\"";

			// The tempo and beat values are written here as constants; the baseBpm field is not
			// used.
			string rFinal = "{\"baseBpm\":116,\"musics\":[{\"id\":1,\"baseBeats\":0.20,\"scores\":["+ baseData +"]}]}";

			Debug.Log ("left " + rFinal);
			return rFinal;
		}

		/// <summary>
		/// Converts one comma group of note numbers to names joined by dots, and sets
		/// sizeBiggerThan1 only when the input contains a comma. Null or empty input yields an
		/// empty string. int.Parse throws FormatException on non-numeric text, and the dictionary
		/// indexer throws KeyNotFoundException for a number that is not a key.
		/// </summary>
		string parseCommas(string input,Dictionary<int,string> map,out bool sizeBiggerThan1){			
			if (string.IsNullOrEmpty(input)) {
				sizeBiggerThan1 = false;
				return string.Empty;
			}
			if (input.IndexOf (',') == -1) {
				sizeBiggerThan1 = false;
				return map [int.Parse (input)];
			} else {
				// For example, "15,30,34,41" gives "d.f1.a1.e2"; no dot follows the last name.
				string[] src = input.Split (new char[]{','});
				string temp = string.Empty;
				int len = src.Length;
				for(int i = 0;i < len;i++){
					string txt = src [i];
					temp += map [int.Parse (txt)];
					// add dot between elements
					if (i != len - 1) {
						temp += ".";
					}
				}
				sizeBiggerThan1 = true;
				return temp;
			}
		}
	}
}
