/*
 * Fetches posts from the social feed's search service and turns each one into a TwitterData. Every
 * field is read with a key check, so a missing or mistyped field is left at its default instead of
 * throwing. The callback runs once per answered search and always gets a list, which is empty when
 * the request, the status or the parsing fails. The instance property creates a scene-surviving
 * object on first use unless a scene object has already registered itself in Awake.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using LitJson;
using UnityEngine;

/// <summary>
/// Searches the social feed for posts and hands them to the caller as TwitterData. The feed's
/// search service answers a ServiceResponse whose data holds the posts:
/// {"status":"success","data":[{"text","retweet_count","user":{"screen_name","profile_image_url"},
/// "entities":{"urls":[{"expanded_url"}]}}],"message":null}.
/// </summary>
public class TwitterAPI : MonoBehaviour
{
    public const string SearchUrl = "https://social-feed.example/search";

    static TwitterAPI _instance;

    /// <summary>The one search client, made on first use when no scene holds it.</summary>
    public static TwitterAPI instance
    {
        get
        {
            // Unity's null check is also true for a destroyed instance, so a new one is made in
            // that case.
            if (_instance == null)
            {
                GameObject go = new GameObject("TwitterAPI");
                // Keeps the client alive across scene loads.
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<TwitterAPI>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        // A scene copy replaces any earlier instance, and a copy made by the instance getter also
        // passes through here during AddComponent.
        _instance = this;
    }

    /// <summary>
    /// Asks for the posts matching query; callback gets them in the answer's order, or an empty
    /// list when the search fails.
    /// </summary>
    public void SearchTwitter(string query, Action<List<TwitterData>> callback)
    {
        // The query is escaped, so "#cup final" goes out as "%23cup%20final".
        string url = SearchUrl + "?q=" + Uri.EscapeDataString(query);
        new HTTPRequest(new Uri(url), (req, res) =>
        {
            List<TwitterData> posts = new List<TwitterData>();
            if (res != null && res.IsSuccess)
            {
                try
                {
                    // Only JSON errors are caught; any of them leaves the list empty.
                    posts = ReadPosts(JsonMapper.ToObject<ServiceResponse>(res.DataAsText));
                }
                catch (JsonException e)
                {
                    Debug.LogWarning("Social feed answer not understood: " + e.Message);
                }
            }
            else
            {
                Debug.LogWarning("Social feed search failed: " + (res != null ? res.DataAsText : "no answer"));
            }
            if (callback != null)
                callback(posts);
        }).Send();
    }

    static List<TwitterData> ReadPosts(ServiceResponse response)
    {
        List<TwitterData> posts = new List<TwitterData>();
        // A non-"success" status, or data that is missing or not an array, gives an empty list,
        // and the service's message is logged when there is one.
        if (response == null || response.status != "success" || response.data == null || !response.data.IsArray)
        {
            if (response != null && !string.IsNullOrEmpty(response.message))
                Debug.LogWarning(response.message);
            return posts;
        }

        foreach (JsonData status in response.data)
        {
            TwitterData post = new TwitterData();
            post.tweetText = Text(status, "text");
            if (status.Keys.Contains("retweet_count") && status["retweet_count"] != null)
                post.retweetCount = status["retweet_count"].IsLong ? (long)status["retweet_count"] : (int)status["retweet_count"];
            if (status.Keys.Contains("user") && status["user"] != null)
            {
                post.screenName = Text(status["user"], "screen_name");
                post.profileImageUrl = Text(status["user"], "profile_image_url");
            }
            // Only the first URL of a post becomes its article link.
            if (status.Keys.Contains("entities") && status["entities"] != null && status["entities"].Keys.Contains("urls")
                && status["entities"]["urls"] != null && status["entities"]["urls"].Count > 0)
            {
                post.articleUrl = Text(status["entities"]["urls"][0], "expanded_url");
            }
            posts.Add(post);
        }
        return posts;
    }

    static string Text(JsonData obj, string key)
    {
        // Returns an empty string when obj is not an object or the key is missing, null or not a
        // string, such as a number.
        if (obj.IsObject && obj.Keys.Contains(key) && obj[key] != null && obj[key].IsString)
            return (string)obj[key];
        return string.Empty;
    }
}
