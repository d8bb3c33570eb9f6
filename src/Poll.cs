using System.Collections.Generic;

/// <summary>
/// A match poll for one user: the question, its answers with their share of the votes, and the
/// user's own answer once voted.
/// </summary>
public class Poll
{
    public string _id;
    public Dictionary<string, string> text;
    public List<Answer> answers = new List<Answer>();
    public bool active;
    public string hasAnswered;
    public int hasAlreadyVoted;
    public Sponsor sponsor;

    public class Answer
    {
        public string _id;
        public Dictionary<string, string> text;
        public string img;
        public int percent;
    }
}
