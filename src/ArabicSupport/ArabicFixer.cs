namespace ArabicSupport
{
	using System;

	public class ArabicFixer
	{
		/// <summary>
		/// Returns an arabic fixed and RTL corrected string.
		/// </summary>
		/// <returns>The fixed string.</returns>
		/// <param name="str">String.</param>
		public static string Fix(string str)
		{
			// Defaults: diacritics hidden, Hindu numerals used.
			return Fix(str, false, true);
		}

		/// <summary>
		/// Fix the specified str by fixing RTL or LTR mixed Arabic string.
		/// </summary>
		/// <param name="str">String to fix.</param>
		/// <param name="rtl">If set to <c>true</c> str is RTL.</param>
		public static string Fix(string str, bool rtl)
		{
			// A right-to-left string is fixed as one run.
			if (rtl)
				return Fix(str);

			String[] words = str.Split(' ');
			string res = string.Empty;
			string arabicText = string.Empty;
			foreach (string word in words)
            {
                // Arabic letters have no case, so a word whose middle character lowercases to a
                // lowercase letter counts as Latin. "Hello" checks index 2, 'l'. The pending
                // Arabic run is fixed first, then the Latin word is appended unchanged.
                if (word.Length > 0 && Char.IsLower(word.ToLower()[word.Length/2]))
                {
                    res += Fix(arabicText) + word + " ";
                    arabicText = string.Empty;
                }
                else
                {
                    arabicText += word + " "; 
                }
            }

			if (arabicText != string.Empty)
				res += Fix(arabicText);

			return res;
		}

		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
		{
			// These are static, so they apply to every later FixLine call until the next Fix sets
			// them.
			ArabicFixerTool.showTashkeel = showTashkeel;
			ArabicFixerTool.useHinduNumbers = useHinduNumbers;

            if (str.Contains("\n"))
            {
                str = str.Replace("\n", System.Environment.NewLine);
            }

			//fix new line problem
			if(str.Contains(Environment.NewLine)){
				// Each line is fixed on its own and rejoined in the same order.
				string[] strSplit = str.Split(new string[]{System.Environment.NewLine}, StringSplitOptions.None);
				if(strSplit.Length==0) return ArabicFixerTool.FixLine(str);
				else if(strSplit.Length==1) return ArabicFixerTool.FixLine(str);

				string res = ArabicFixerTool.FixLine(strSplit[0]);
				if(strSplit.Length>1){
					for(int i=1; i<strSplit.Length; i++){
						res += Environment.NewLine + ArabicFixerTool.FixLine(strSplit[i]);
					}
				}
				return res;
			}
			else{
				return ArabicFixerTool.FixLine(str);
			}
		}
	}
}
