using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The match screen's answer for one user: the match with its timeline, stats and settings, the
/// cards the user played and the user's score.
/// </summary>
public class LiveMatch
{
    public MatchData matchData;
    public List<PlayCard> playedCards = new List<PlayCard>();
    public int userScore;

    public class MatchData : ScheduledMatch
    {
        public DateTime server_time;
        public List<Segment> timeline = new List<Segment>();
        public List<JsonData> stats;
        public List<string> headtohead;
        public MatchSettings settings;

        /// <summary>
        /// The value of a stat in the stat set named setName ("match", "home_team", "away_team"),
        /// or -1 when the set or the stat is missing.
        /// </summary>
        public int GetStatByName(string setName, string statName)
        {
            if (stats == null)
                return -1;

            foreach (JsonData set in stats)
            {
                if (set.IsObject && set.Keys.Contains("name") && set["name"].IsString && (string)set["name"] == setName)
                {
                    if (!set.Keys.Contains(statName) || set[statName] == null)
                        return -1;
                    JsonData value = set[statName];
                    if (value.IsInt)
                        return (int)value;
                    if (value.IsLong)
                        return (int)(long)value;
                    if (value.IsDouble)
                        return (int)(double)value;
                    return -1;
                }
            }
            return -1;
        }
    }

    /// <summary>One segment of the match (pregame, halves, breaks) with its events.</summary>
    public class Segment
    {
        public Dictionary<string, string> text;
        public bool timed;
        public DateTime start;
        public int sport_start_time;
        public List<GameEvent> events = new List<GameEvent>();
    }

    public class MatchSettings
    {
        public Dictionary<string, int> gameCards = new Dictionary<string, int>();
        public string hashtag;
        public MatchRules matchRules;
    }
}

/// <summary>
/// What a free user may play in a match: the segments, the time window around the start and the
/// card cap.
/// </summary>
public class MatchRules
{
    public List<int> freeUserPlaySegments = new List<int>();
    public bool freeUserHasPlayTimeWindow;
    public int freeUserPregameTimeWindow;
    public int freeUserLiveTimeWindow;
    public bool freeUserCardsCap;
    public int freeUserCardsLimit;
}

/// <summary>One event of the match timeline (goal, card, substitution, segment start or end).</summary>
public class GameEvent
{
    public string _id;
    public string type;
    public string team;
    public int time;
    public int state;
    public DateTime created;
    public bool timeline_event;
    public List<EventPlayer> players;

    public class EventPlayer
    {
        public Dictionary<string, string> name;
    }
}

/// <summary>A set of match stats.</summary>
public class StatsMod
{
}

/// <summary>A question that decides whether the user may win the match's prizes.</summary>
public class PrizeEligibilityQuestion
{
    public string text;
    public List<Answer> answers = new List<Answer>();
    public string correct;

    public class Answer
    {
        public string _id;
        public string text;
    }
}
