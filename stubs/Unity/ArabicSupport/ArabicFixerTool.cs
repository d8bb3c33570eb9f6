// Stands in for ArabicSupport's ArabicFixerTool: Arabic letters shaped into their joined forms and a line put in right-to-left display order.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
	public static class ArabicFixerTool
	{
		/// <summary>Keep the diacritics (harakat) on their letters; otherwise they are dropped.</summary>
		public static bool showTashkeel = true;
		/// <summary>Write digits as Arabic-Indic (Hindu) digits.</summary>
		public static bool useHinduNumbers = false;

		const char Lam = '\u0644', Tatweel = '\u0640';

		/// <summary>Letter -> its isolated presentation form and how many forms follow it (isolated, final, initial, medial).</summary>
		static readonly Dictionary<char, KeyValuePair<char, int>> Forms = new Dictionary<char, KeyValuePair<char, int>>();

		/// <summary>Alef kind after a lam -> the isolated form of the lam-alef ligature (the final form is the next code).</summary>
		static readonly Dictionary<char, char> LamAlef = new Dictionary<char, char>
		{
			{ '\u0622', '\uFEF5' }, { '\u0623', '\uFEF7' }, { '\u0625', '\uFEF9' }, { '\u0627', '\uFEFB' }
		};

		static ArabicFixerTool ()
		{
			// Letters that join on both sides: four forms.
			Add(4, "\u0626\uFE89 \u0628\uFE8F \u062A\uFE95 \u062B\uFE99 \u062C\uFE9D \u062D\uFEA1 \u062E\uFEA5 \u0633\uFEB1 \u0634\uFEB5 \u0635\uFEB9 \u0636\uFEBD \u0637\uFEC1 \u0638\uFEC5 \u0639\uFEC9 \u063A\uFECD \u0641\uFED1 \u0642\uFED5 \u0643\uFED9 \u0644\uFEDD \u0645\uFEE1 \u0646\uFEE5 \u0647\uFEE9 \u064A\uFEF1 \u067E\uFB56 \u0686\uFB7A \u06A9\uFB8E \u06AF\uFB92 \u06CC\uFBFC");
			// Letters that join only to the letter before them: isolated and final.
			Add(2, "\u0622\uFE81 \u0623\uFE83 \u0624\uFE85 \u0625\uFE87 \u0627\uFE8D \u0629\uFE93 \u062F\uFEA9 \u0630\uFEAB \u0631\uFEAD \u0632\uFEAF \u0648\uFEED \u0649\uFEEF \u0698\uFB8A");
			// Hamza joins to nothing.
			Add(1, "\u0621\uFE80");
		}

		static void Add (int count, string pairs)
		{
			foreach (string p in pairs.Split(' ')) Forms[p[0]] = new KeyValuePair<char, int>(p[1], count);
		}

		static bool IsTashkeel (char c) { return (c >= '\u064B' && c <= '\u0655') || c == '\u0670'; }

		static bool IsRtl (char c)
		{
			return (c >= '\u0590' && c <= '\u08FF' && !IsDigit(c)) || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
		}

		static bool IsDigit (char c) { return (c >= '0' && c <= '9') || (c >= '\u0660' && c <= '\u0669') || (c >= '\u06F0' && c <= '\u06F9'); }

		/// <summary>Whether a letter links to the letter after it.</summary>
		static bool JoinsForward (char c) { return c == Tatweel || (Forms.ContainsKey(c) && Forms[c].Value == 4); }

		/// <summary>Whether a letter can link to the letter before it.</summary>
		static bool JoinsBack (char c) { return c == Tatweel || (Forms.ContainsKey(c) && Forms[c].Value >= 2); }

		/// <summary>
		/// One line made ready for a left-to-right renderer: letters in their joined forms (lam-alef as
		/// one ligature), diacritics kept or dropped by showTashkeel, and the whole put in right-to-left
		/// order with Latin words and numbers still reading left to right. A line without Arabic comes
		/// back as it was.
		/// </summary>
		public static string FixLine (string str)
		{
			if (string.IsNullOrEmpty(str)) return str;
			bool arabic = false;
			foreach (char c in str) if (IsRtl(c)) { arabic = true; break; }
			if (!arabic) return str;
			return Reorder(Shape(str));
		}

		/// <summary>The line as clusters (a character with the diacritics on it), letters shaped.</summary>
		static List<string> Shape (string s)
		{
			List<string> clusters = new List<string>();
			for (int i = 0; i < s.Length; ++i)
			{
				char c = s[i];
				if (IsTashkeel(c))
				{
					if (!showTashkeel) continue;
					if (clusters.Count > 0) clusters[clusters.Count - 1] += c;
					else clusters.Add(c.ToString());
					continue;
				}
				if (useHinduNumbers && c >= '0' && c <= '9') c = (char)('\u0660' + (c - '0'));
				if (!Forms.ContainsKey(c) && c != Tatweel) { clusters.Add(c.ToString()); continue; }

				char prev = Neighbour(s, i, -1), next = Neighbour(s, i, 1);
				bool joinsPrev = prev != '\0' && JoinsForward(prev) && JoinsBack(c);

				if (c == Lam && LamAlef.ContainsKey(next))
				{
					string marks = "";
					int j = i + 1;
					for (; s[j] != next; ++j) if (showTashkeel) marks += s[j];
					clusters.Add((char)(LamAlef[next] + (joinsPrev ? 1 : 0)) + marks);
					i = j;
					continue;
				}
				if (c == Tatweel) { clusters.Add(c.ToString()); continue; }

				bool joinsNext = next != '\0' && JoinsForward(c) && JoinsBack(next);
				KeyValuePair<char, int> f = Forms[c];
				int form = f.Value == 1 ? 0 : joinsPrev && joinsNext ? 3 : joinsPrev ? 1 : joinsNext ? 2 : 0;
				clusters.Add(((char)(f.Key + form)).ToString());
			}
			return clusters;
		}

		/// <summary>The nearest letter before (dir -1) or after (dir 1), skipping diacritics; '\0' when none.</summary>
		static char Neighbour (string s, int i, int dir)
		{
			for (int j = i + dir; j >= 0 && j < s.Length; j += dir)
				if (!IsTashkeel(s[j])) return s[j];
			return '\0';
		}

		enum Kind { R, L, D, N }

		static Kind KindOf (string cluster)
		{
			char c = cluster[0];
			if (IsDigit(c)) return Kind.D;
			if (IsRtl(c)) return Kind.R;
			if (char.IsLetter(c)) return Kind.L;
			return Kind.N;
		}

		/// <summary>
		/// Display order for a right-to-left line: Latin runs, and numbers, keep their inner order;
		/// everything else is reversed and brackets are mirrored.
		/// </summary>
		static string Reorder (List<string> clusters)
		{
			int n = clusters.Count;
			Kind[] kinds = new Kind[n];
			for (int i = 0; i < n; ++i) kinds[i] = KindOf(clusters[i]);

			// Separators inside a number belong to it: 3.5, 10:30, 1,000, a 3-1 score.
			for (int i = 1; i < n - 1; ++i)
				if (kinds[i] == Kind.N && kinds[i - 1] == Kind.D && kinds[i + 1] == Kind.D && ".,:/-+".IndexOf(clusters[i][0]) >= 0)
					kinds[i] = Kind.D;

			// A number after Latin text counts as Latin; after Arabic (or at the start) as Arabic when
			// deciding where the spaces around it belong.
			Kind[] strong = new Kind[n];
			Kind last = Kind.R;
			for (int i = 0; i < n; ++i)
			{
				if (kinds[i] == Kind.R || kinds[i] == Kind.L) last = kinds[i];
				strong[i] = kinds[i] == Kind.D ? last : kinds[i];
			}

			// Left-to-right clusters: Latin letters, digits, and neutrals with Latin on both sides.
			bool[] ltr = new bool[n];
			for (int i = 0; i < n; ++i)
			{
				if (kinds[i] != Kind.N) { ltr[i] = kinds[i] != Kind.R; continue; }
				int a = i, b = i;
				while (a >= 0 && kinds[a] == Kind.N) --a;
				while (b < n && kinds[b] == Kind.N) ++b;
				ltr[i] = a >= 0 && b < n && strong[a] == Kind.L && strong[b] == Kind.L;
			}

			StringBuilder sb = new StringBuilder();
			for (int i = n - 1; i >= 0; )
			{
				if (!ltr[i]) { sb.Append(Mirror(clusters[i])); --i; continue; }
				int start = i;
				while (start > 0 && ltr[start - 1]) --start;
				for (int k = start; k <= i; ++k) sb.Append(clusters[k]);
				i = start - 1;
			}
			return sb.ToString();
		}

		static string Mirror (string cluster)
		{
			int k = "()[]{}<>«»".IndexOf(cluster[0]);
			if (k < 0) return cluster;
			return "()[]{}<>«»"[k ^ 1] + cluster.Substring(1);
		}
	}
}
