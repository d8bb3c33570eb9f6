using System;
using System.Collections.Generic;

/// <summary>A news article as the article search returns it.</summary>
public class Publication
{
    public string _id;
    public DateTime publishDate;
    public string photo;
    public Content publication;

    public class Content
    {
        public Dictionary<string, string> title;
    }
}

/// <summary>The article search posted to the data server: how many, which type, related to what.</summary>
public class publicationQuerry
{
    public int limit;
    public string type;
    public string related;
}
