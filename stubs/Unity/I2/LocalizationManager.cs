// Stands in for I2 Localization's LocalizationManager (I2.Loc): the current language, remembered in PlayerPrefs, term translations from the shipped terms file, and the right-to-left fix.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		/// <summary>PlayerPrefs key holding the chosen language's name.</summary>
		const string LanguagePref = "I2 Language";
		const string TermsFile = "Localization.json";

		class Language { public string code, name; public bool rtl; }

		static List<Language> mLanguages;
		static Dictionary<string, Dictionary<string, string>> mTerms;

		/// <summary>
		/// The terms file: beside the program, else src/Resources of the folder holding Game.csproj
		/// above the program, the working folder or this source file.
		/// </summary>
		static string FindTermsFile ([System.Runtime.CompilerServices.CallerFilePath] string source = "")
		{
			string here = Path.Combine(AppContext.BaseDirectory, TermsFile);
			if (File.Exists(here)) return here;
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory(), Path.GetDirectoryName(source) })
			{
				if (string.IsNullOrEmpty(start) || !Directory.Exists(start)) continue;
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					if (!File.Exists(Path.Combine(d.FullName, "Game.csproj"))) continue;
					string p = Path.Combine(d.FullName, "src", "Resources", TermsFile);
					if (File.Exists(p)) return p;
				}
			}
			return null;
		}

		static void Load ()
		{
			if (mTerms != null) return;
			mLanguages = new List<Language>();
			mTerms = new Dictionary<string, Dictionary<string, string>>();
			string path = FindTermsFile();
			if (path == null)
			{
				Debug.LogError("Localization: " + TermsFile + " not found");
				mLanguages.Add(new Language { code = "en", name = "English" });
				return;
			}
			JsonData data = JsonMapper.ToObject(File.ReadAllText(path, Encoding.UTF8));
			foreach (JsonData l in data["languages"])
				mLanguages.Add(new Language { code = (string)l["code"], name = (string)l["name"], rtl = l.Keys.Contains("rtl") && (bool)l["rtl"] });
			JsonData terms = data["terms"];
			foreach (string term in terms.Keys)
			{
				Dictionary<string, string> byLang = new Dictionary<string, string>();
				foreach (string code in terms[term].Keys) byLang[code] = (string)terms[term][code];
				mTerms[term] = byLang;
			}
		}

		static Language Current
		{
			get
			{
				Load();
				string name = PlayerPrefs.GetString(LanguagePref, "");
				foreach (Language l in mLanguages) if (l.name == name) return l;
				return mLanguages[0];
			}
		}

		/// <summary>"en", "ar", "fr"; setting it switches the language and remembers the choice.</summary>
		public static string CurrentLanguageCode
		{
			get { return Current.code; }
			set
			{
				Load();
				foreach (Language l in mLanguages)
				{
					if (l.code != value) continue;
					PlayerPrefs.SetString(LanguagePref, l.name);
					PlayerPrefs.Save();
					return;
				}
				Debug.LogWarning("Localization: no language with code " + value);
			}
		}

		/// <summary>"English", "Arabic", "French".</summary>
		public static string CurrentLanguage
		{
			get { return Current.name; }
			set
			{
				Load();
				foreach (Language l in mLanguages) if (l.name == value) { CurrentLanguageCode = l.code; return; }
			}
		}

		public static bool IsRight2Left { get { return Current.rtl; } }

		/// <summary>
		/// The term in the current language, English where it has no text there, null for an unknown
		/// term. In a right-to-left language it gets the RTL fix unless FixForRTL is false.
		/// </summary>
		public static string GetTermTranslation (string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
		{
			Load();
			Dictionary<string, string> byLang;
			if (Term == null || !mTerms.TryGetValue(Term, out byLang)) return null;
			string text;
			if (!byLang.TryGetValue(Current.code, out text) && !byLang.TryGetValue("en", out text)) return null;
			if (FixForRTL && IsRight2Left) text = ApplyRTLfix(text, maxLineLengthForRTL, ignoreRTLnumbers);
			return text;
		}

		/// <summary>
		/// Shapes and orders the line for right-to-left display through ArabicFixer, first wrapped to
		/// lines of at most maxCharacters (0: no wrapping). ignoreNumbers keeps Western digits;
		/// otherwise they become Hindu digits.
		/// </summary>
		public static string ApplyRTLfix (string line, int maxCharacters = 0, bool ignoreNumbers = true)
		{
			if (string.IsNullOrEmpty(line)) return line;
			if (maxCharacters > 0) line = Wrap(line, maxCharacters);
			return ArabicSupport.ArabicFixer.Fix(line, false, !ignoreNumbers);
		}

		/// <summary>
		/// The RTL fix, only when the current language is right-to-left. useArabicFont: the label's
		/// font draws Hindu digits, so digits are turned into them.
		/// </summary>
		public static string FixRTL_IfNeeded (string text, int maxCharacters = 0, bool useArabicFont = false)
		{
			if (!IsRight2Left) return text;
			return ApplyRTLfix(text, maxCharacters, !useArabicFont);
		}

		/// <summary>Breaks each line between words so none passes max characters (a longer word stays whole).</summary>
		static string Wrap (string text, int max)
		{
			StringBuilder sb = new StringBuilder();
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			for (int i = 0; i < lines.Length; ++i)
			{
				if (i > 0) sb.Append('\n');
				int len = 0;
				foreach (string word in lines[i].Split(' '))
				{
					if (len > 0 && len + 1 + word.Length > max) { sb.Append('\n'); len = 0; }
					else if (len > 0) { sb.Append(' '); ++len; }
					sb.Append(word);
					len += word.Length;
				}
			}
			return sb.ToString();
		}
	}
}
