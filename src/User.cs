using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;

/// <summary>
/// The signed-in player as the users API sends it; also the user of a profile's stats.
/// </summary>
public class User
{
    public string _id;
    public string username;
    public string picture;
    public string country;
    public string msisdn;
    public string gender;
    public string birth;
    public Dictionary<string, bool> pushSettings;
    public string social_id;
    public string token;
    public string customerType = "free";
    public Subscription subscription;
    public bool subscriptionValidated;
    public List<string> unlockedmatches = new List<string>();
    public List<string> blockedusers = new List<string>();
    public DateTime server_time;
    public LeaderCheck leaderCheckObj = new LeaderCheck();

    // As a profile's user
    public double level;
    public List<Achievement> achievements = new List<Achievement>();
    public UserStats stats;
    public RankingStats rankingStats;
    public bool isOnline;

    /// <summary>
    /// Sends the editable profile fields of this user to the server.
    /// </summary>
    public void saveProfileData()
    {
        Hashtable data = new Hashtable();
        data.Add("username", username);
        data.Add("country", country);
        data.Add("gender", gender);
        data.Add("birth", birth);
        data.Add("picture", picture);
        Send(data);
    }

    public static void updatePic(string url)
    {
        Main.AppUser.picture = url;
        Hashtable data = new Hashtable();
        data.Add("picture", url);
        Send(data);
    }

    /// <summary>
    /// Saves the push settings; the loader that the settings raised goes down on the answer.
    /// </summary>
    public static void updatePushSetts(Dictionary<string, bool> settings)
    {
        Hashtable data = new Hashtable();
        data.Add("pushSettings", settings);
        Send(data, () => Loader.Visible(false));
    }

    internal static void Send(Hashtable data, Action answered = null)
    {
        BedbugRest.API.PutOne(Main.Settings.apis["users"] + "/" + Main.AppUser._id, data, (req, res) =>
        {
            if (res == null || !res.IsSuccess) Debug.LogWarning("User update failed");
            if (answered != null) answered();
        }, Main.AppUser.token);
    }
}

public class LeaderCheck
{
    public string matchId;
    public int lastPos;
}

public class RankingStats
{
    public int bestRank;
    public ScheduledMatch bestRankMatch;
    public int bestScore;
    public ScheduledMatch bestScoreMatch;
}

public enum SUBSCRIPTION_STATUS { Active = 1, Expired = 2, Canceling = 3 }

public class Subscription
{
    public int state;
    public string stateVerbose;
    public DateTime end;
    public string provider;
    public string receiptid;
    public string purchaseToken;
    public string appleReceipt;

    /// <summary>
    /// Sets the new state and end date and saves the subscription on the user. A "Canceled" that
    /// the caller set stays while the state stays Active (a contract cancelled inside its paid week).
    /// </summary>
    public void update(int state, DateTime end)
    {
        this.state = state;
        this.end = end;
        if (!(state == (int)SUBSCRIPTION_STATUS.Active && stateVerbose == "Canceled"))
            stateVerbose = state == (int)SUBSCRIPTION_STATUS.Canceling ? "Canceled" : ((SUBSCRIPTION_STATUS)state).ToString();
        Hashtable data = new Hashtable();
        data.Add("subscription", this);
        User.Send(data);
    }
}

/// <summary>
/// The few fields of a user that travel with an interaction (taunt).
/// </summary>
public class simpleUser
{
    public string _id;
    public string username;
    public string picture;
}
