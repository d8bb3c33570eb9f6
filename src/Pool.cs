using System.Collections.Generic;

/// <summary>A match's prize pool: the prizes by place.</summary>
public class Pool
{
    public List<Prize> prizes = new List<Prize>();

    public class Prize
    {
        public string picture;
        public Dictionary<string, int> positions;
        public Dictionary<string, string> text;

        /// <summary>
        /// The English ordinal ending of a place: 1st, 2nd, 3rd, 4th, but 11th, 12th, 13th, and
        /// again 21st, 22nd, 111th.
        /// </summary>
        public static string returnEnding(int place)
        {
            int lastTwo = place % 100;
            if (lastTwo >= 11 && lastTwo <= 13)
                return "th";

            switch (place % 10)
            {
                case 1: return "st";
                case 2: return "nd";
                case 3: return "rd";
                default: return "th";
            }
        }
    }
}
