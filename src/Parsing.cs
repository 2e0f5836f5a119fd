/*
 * Flattens XML into string dictionaries and parses the compact text formats the rest of the
 * program stores in settings. Two recursive walkers turn leaf text nodes into entries keyed by
 * element names. The Iter variant also uses the grandparent name and the shared static counter
 * iteration, which it advances after the last child of each group and never resets. The other
 * helpers make a weighted random choice, build mouth-movement timing for speech text, and split
 * comma, semicolon or "###" separated strings into lists, numbers, points and colours.
 */
using System;
using UnityEngine;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Timers;
using System.Xml.Serialization;
using System.Xml;

public class Parsing {
	
	/// <summary>
	/// Advanced only by AssignNodesToListIter when suffix is empty; nothing in this class resets
	/// it.
	/// </summary>
	public static int iteration;
	
	/// <summary>
	/// Recursion reaches leaf nodes, and each leaf is keyed by its parent element's name. With an
	/// empty suffix, repeated names concatenate: &lt;a&gt;x&lt;/a&gt;&lt;a&gt;y&lt;/a&gt; gives a =
	/// "xy". Additional also stores each attribute as name_attr. With a suffix, only elements whose
	/// last '_' segment equals it are kept, for example "door_en" for "en". These overwrite earlier
	/// values and skip attributes.
	/// </summary>
	public static void AssignNodesToList (Dictionary<string,string> list, XmlNodeList nodes, string suffix = "", bool Additional = false) {
		for(int nodeCasa = 0; nodeCasa < nodes.Count; ++nodeCasa) {
			if(nodes [nodeCasa].NodeType != XmlNodeType.Comment) {
				if(nodes [nodeCasa].HasChildNodes) {
					AssignNodesToList(list, nodes[nodeCasa].ChildNodes, suffix, Additional);
				} else if(nodes [nodeCasa].Value != string.Empty && nodes [nodeCasa].NodeType != XmlNodeType.Comment) {
					if(suffix == string.Empty) {
						if(list.ContainsKey(nodes[nodeCasa].ParentNode.Name)) {
							list[nodes[nodeCasa].ParentNode.Name] += nodes[nodeCasa].Value;
						} else {
							list[nodes[nodeCasa].ParentNode.Name] = nodes[nodeCasa].Value;
						}
						
						if(Additional) {
							for(int i = 0; i < nodes[nodeCasa].ParentNode.Attributes.Count; ++i) {
								list[nodes[nodeCasa].ParentNode.Name + "_" + nodes[nodeCasa].ParentNode.Attributes[i].Name] = nodes[nodeCasa].ParentNode.Attributes[i].Value;
							}
						}
					} else {
						string[] substrs = nodes [nodeCasa].ParentNode.Name.Split(new char[]{'_'});
						if(substrs[substrs.Length-1] == suffix) {
							list[nodes[nodeCasa].ParentNode.Name] = nodes[nodeCasa].Value;
						}
					}
				}
			}
		}
	}
	
	public static void AssignNodesToListIter (Dictionary<string, string> list, XmlNodeList nodes, string suffix = "", bool Additional = false, bool iter = false) {
		for(int nodeCasa = 0; nodeCasa < nodes.Count; ++nodeCasa) {
			if(nodes[nodeCasa].NodeType != XmlNodeType.Comment) {
				if(nodes[nodeCasa].HasChildNodes) {
					AssignNodesToListIter(list, nodes[nodeCasa].ChildNodes, suffix, Additional, iter);
				} else if(nodes[nodeCasa].Value != string.Empty && nodes[nodeCasa].NodeType != XmlNodeType.Comment) {
					// The key is the grandparent name, then the counter when iter is set, then "_"
					// and the parent name. <room><width>5</width></room> gives "room_width", or
					// "room3_width" when iter is set and iteration is 3.
					string key = nodes[nodeCasa].ParentNode.ParentNode.Name;
					if(iter) {
						key += iteration.ToString(World.invariantCultureInfo);
					}
					key += "_" + nodes[nodeCasa].ParentNode.Name;
					
					if(suffix == string.Empty) {
						if(list.ContainsKey(key)) {
							list[key] += nodes[nodeCasa].Value;
						} else {
							list[key] = nodes[nodeCasa].Value;
						}
						
						if(Additional) {
							for(int i = 0; i < nodes[nodeCasa].ParentNode.Attributes.Count; ++i) {
								list[key + "_" + nodes[nodeCasa].ParentNode.Attributes[i].Name] = nodes[nodeCasa].ParentNode.Attributes[i].Value;
							}
						}
						
						// The counter advances once per group, when this leaf's element is the
						// grandparent's last child, whether or not iter is set.
						if(nodes[nodeCasa].ParentNode.ParentNode.LastChild == nodes[nodeCasa].ParentNode) {
							++iteration;
						}
					} else {
						string[] substrs = nodes[nodeCasa].ParentNode.Name.Split(new char[]{'_'});
						if(substrs[substrs.Length-1] == suffix) {
							list[key] = nodes[nodeCasa].Value;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// "a,2;b" gives a = 2 and b = defaultValue. A trailing ';' adds an empty key with the default
	/// value, and a repeated name keeps its last value.
	/// </summary>
	public static Dictionary<string, float> ParseDictionaryValues (string text, float defaultValue = 100) {
		Dictionary<string, float> result = new Dictionary<string, float>();
		
		string[] entries = text.Split(new char[]{';'});
		foreach(string entry in entries) {
			string[] parts = entry.Split(new char[]{','});
			if(parts.Length == 2) {
				result [parts [0]] = Convert.ToSingle(parts [1], World.invariantCultureInfo);
			} else {
				result [parts [0]] = defaultValue;
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// An entry's prefix is its leading non-digit characters, so "us12" has prefix "us". With an
	/// empty prefix every entry counts. The first pass sums the matching weights, and the second
	/// walks their running total up to the random draw. For {s1:30, s2:70} with prefix "s", a draw
	/// of 45 passes 30 and stops at 100, returning "s2". An empty string is returned if nothing is
	/// reached.
	/// </summary>
	public static string AccumulateProbabilityString (Dictionary<string, float> probabilities, string prefix = "") {
		float total = 0f;
		foreach(KeyValuePair<string, float> pair in probabilities) {
			string keyPrefix = "";
			if(prefix != string.Empty) {
				for(int i = 0; i < pair.Key.Length; ++i) {
					if(!Char.IsNumber(pair.Key [i])) {
						keyPrefix += pair.Key [i];
					} else {
						break;
					}
				}
			}
			if(keyPrefix == prefix) {
				total += pair.Value;
			}
		}
		
		// random value for segment
		float resultValue;
		// These prefixes draw an integer from HouseBuilder.systemRandom, which truncates total and
		// excludes it. All other prefixes use Unity's float range.
		if(prefix == "s" || prefix == "b" || prefix == "us" || prefix == "ub") {	// system
			resultValue = HouseBuilder.systemRandom.Next(0, (int)total);
		} else {	// for all
			resultValue = UnityEngine.Random.Range(0f, total);
		}
		
		float accumulated = 0f;
		string resultKey = string.Empty;
		foreach(KeyValuePair<string, float> pair in probabilities) {
			string keyPrefix = "";
			if(prefix != string.Empty) {
				for(int i = 0; i < pair.Key.Length; ++i) {
					if(!Char.IsNumber(pair.Key [i])) {
						keyPrefix += pair.Key [i];
					} else {
						break;
					}
				}
			}
			if(keyPrefix == prefix) {
				accumulated += pair.Value;

				if(resultValue <= accumulated) {
					resultKey = pair.Key;
					break;
				}
			}
		}
		
		return resultKey;
	}
	
	public static List<string> GenerateSplittingString (string a) {
		List<string> result = new List<string>();
		
		// Unlike SplitString, this drops every empty piece, including those between adjacent
		// markers.
		string[] parts = a.Split(new string[]{"###"}, StringSplitOptions.RemoveEmptyEntries);
		foreach(string part in parts) {
			result.Add(part);
		}
		
		return result;
	}
	
	/// <summary>
	/// One mouth state held for duration seconds; charIndex is the start of the word it belongs to.
	/// </summary>
	public struct SpeechSegment {
		public bool mouthOpen;
		public float duration;
		public int charIndex;
	}

	/// <summary>
	/// Output always begins with a closed 0.2s segment at index -1 and ends with one at
	/// text.Length. For "..." there is a single closed 1s segment between them.
	/// </summary>
	public static List<SpeechSegment> ParseSpeech (string text) {
		List<SpeechSegment> segments = new List<SpeechSegment>();
		
		int letterCount = 0;
		int wordStart = 0;
		
		SpeechSegment border;
		border.mouthOpen = false;
		border.duration = 0.2f;
		border.charIndex = -1;
		segments.Add(border);
		
		if(text == "...") {
			border.duration = 1f;
			border.charIndex = 0;
			segments.Add(border);
		} else {
			for(int i = 0; i < text.Length; ++i) {
				// Whitespace and punctuation other than '-' toggle the mouth for 0.07s. When the
				// next character starts a word, a closed 0.2s pause follows, still tagged with the
				// old wordStart, and then wordStart moves on.
				if(Char.IsWhiteSpace(text[i]) || (Char.IsPunctuation(text[i]) && text[i] != '-')) {
					SpeechSegment toggle;
					
					SpeechSegment last = segments[segments.Count-1];
					toggle.mouthOpen = !last.mouthOpen;
					toggle.duration = 0.07f;
					toggle.charIndex = wordStart;
					segments.Add(toggle);

					if(i < text.Length - 1) {
						if(!Char.IsWhiteSpace(text[i+1]) && !Char.IsPunctuation(text[i+1])) {
							SpeechSegment pause;
							pause.mouthOpen = false;
							pause.duration = 0.2f;
							pause.charIndex = wordStart;
							
							segments.Add(pause);
							
							wordStart = i+1;
						}
					}
					
					letterCount = 0;
				} else {
					if (text [i] != '-') {
						++letterCount;
					}
					
					// Every third non-dash letter in a row toggles the mouth. For "hello", the
					// toggle opens at 'l' and the remaining "lo" adds nothing, giving border,
					// open, border.
					if(letterCount == 3) {
						SpeechSegment syllable;

						syllable.mouthOpen = !segments[segments.Count-1].mouthOpen;
						syllable.duration = 0.07f;
						syllable.charIndex = wordStart;

						segments.Add(syllable);
						letterCount = 0;
					}
				}
			}
		}
		
		// The end border reuses border, whose mouthOpen was never changed, so it is closed.
		border.duration = 0.2f;
		border.charIndex = text.Length;
		segments.Add(border);
		
		return segments;
	}
	
	// char with code "," -> arr [0] = code
	public static int[] ConvertStringToArrayInt (string text) {
		// Empty pieces are skipped, so "1,,2" gives [1, 2]; a non-numeric piece throws
		// FormatException.
		string[] elements = text.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries);
		int[] tmpArray = new int[elements.Length];
		
		for(int i = 0; i < elements.Length; ++i) {
			tmpArray [i] = Convert.ToInt32(elements [i], World.invariantCultureInfo);
		}
		
		return tmpArray;
	}
	
	public static List<int> ConvertStringToListInt (string s) {
		List<int> result = new List<int>();
		string[] a = s.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries);
		
		for(int i = 0; i < a.Length; ++i) {
			result.Add(Convert.ToInt32(a [i], World.invariantCultureInfo));
		}
		
		return result;
	}
	
	public static float[] ConvertStringToArrayFloat (string text) {
		string[] elements = text.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries);
		float[] tmpArray = new float[elements.Length];
		
		for(int i = 0; i < elements.Length; ++i) {
			tmpArray [i] = Convert.ToSingle(elements [i], World.invariantCultureInfo);
		}
		
		return tmpArray;
	}

    /// <summary>
    /// Output keeps a trailing comma, so [1, 2] becomes "1,2,", which ConvertStringToListInt reads
    /// back because it drops empty pieces.
    /// </summary>
    public static string ConvertListIntToString (List<int> a) {
        string result = string.Empty;
		for(int i = 0; i < a.Count; ++i) {
			result += a [i].ToString(World.invariantCultureInfo) + ",";
		}
		
		return result;
	}
	
	public static List<string> SplitLines (string text) {
		List<string> lines = new List<string>();
		
		// Splits only where a newline is followed by a tab; a bare newline stays inside a line.
		string[] parts = text.Split(new string[]{"\n\t"}, StringSplitOptions.RemoveEmptyEntries);
		
		for(int i = 0; i < parts.Length; ++i) {
			lines.Add(parts [i]);
		}
		
		return lines;
	}
	
	public static List<Vector2> ParseStringToVector2List (string s) {
		List<Vector2> points = new List<Vector2>();
		string[] array = s.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
		
		foreach(string point in array) {
			string[] coords = point.Split (new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
			
			// "1,2;3,4" gives (1,2) and (3,4). The second number is treated as z and stored in the
			// vector's y, and a point with fewer than two numbers throws.
			float x = Convert.ToSingle(coords[0], World.invariantCultureInfo);
			float z = Convert.ToSingle(coords[1], World.invariantCultureInfo);
			
			points.Add (new Vector2(x, z));
		}
		
		return points;
	}
	
	public static Color ParseStringToColor (string text) {
		string[] parts = text.Split(new char[]{','});

		int red = Convert.ToInt32(parts [0], World.invariantCultureInfo);
		int green = Convert.ToInt32(parts [1], World.invariantCultureInfo);
		int blue = Convert.ToInt32(parts [2], World.invariantCultureInfo);

		// Components from 0 to 255 are scaled to 0 to 1, so "255,128,0" gives about (1, 0.502, 0)
		// with alpha 1; any extra parts are ignored.
		return new Color(red / 255f, green/ 255f, blue/ 255f);
	}
	
	// split string
	public static List<string> SplitString (string text) {
		// Empty pieces between adjacent markers are kept, but the empty piece before a leading
		// "###" or after a trailing one is dropped. For "###a######b###", parts are "", "a", "",
		// "b", "" and the result is "a", "", "b".
		string[] parts = text.Split(new string[]{"###"}, StringSplitOptions.None);
		
		List<string> result = new List<string>();

		int a = 0;
		int end = parts.Length;

		// Trimming affects only the start and end checks, so whitespace before a leading marker is
		// dropped along with the first piece.
		text = text.Trim();

		if(text.StartsWith("###")) {
			a = 1;
		}
		
		if(text.EndsWith("###")) {
			end = parts.Length - 1;
		}
		
		for(int i = a; i < end; ++i) {
			result.Add(parts [i]);
		}
		
		return result;
	}
}
