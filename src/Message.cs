using System;
using System.Collections.Generic;

/// <summary>A message of the user's mail box.</summary>
public class Message
{
    public string _id;
    public Dictionary<string, string> title;
    public Dictionary<string, string> msg;
    public string link;
    public string img;
    public DateTime created;
    public bool welcome;
}
