// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): identity and friends come from the JSON file named by env FB_IDENTITY_FILE.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    /// <summary>
    /// The identity file: {"id": "...", "name": "...", "email": "...", "picture": "url",
    /// "friends": [{"id": "...", "name": "..."}, ...]}. Answers reach the callbacks on the player's loop.
    /// </summary>
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        static JsonData identity;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            // Initialization is immediate: no app id is read, and onHideUnity and authResponse are
            // ignored, unlike the SDK's FB.Init.
            IsInitialized = true;
            if (onInitComplete != null)
                Player.Post(() => onInitComplete());
        }

        /// <summary>
        /// No login dialog is shown and the user cannot cancel: every requested permission is
        /// reported as granted, and the token is made from the identity file's id.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Result result;
            string error = ReadIdentity();
            if (!IsInitialized)
                result = Result.Failure("FB.Init has not been called");
            else if (error != null)
                result = Result.Failure(error);
            else
            {
                string userId = identity["id"].ToString();
                AccessToken.CurrentAccessToken = new AccessToken("token-" + userId, userId);
                JsonData raw = new JsonData();
                raw["user_id"] = userId;
                raw["access_token"] = AccessToken.CurrentAccessToken.TokenString;
                raw["granted_permissions"] = string.Join(",", permissions ?? new string[0]);
                result = new Result(raw.ToJson(), null);
            }
            Answer(callback, result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// Graph queries on "me": "me?fields=a,b" or "me/edge", with the fields id, name, email,
        /// friends and picture; id is always in the answer.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            // Only paths on me are answered, from the identity file; the SDK sends any Graph query
            // to Facebook, whereas here the method and formData are ignored.
            if (!IsLoggedIn)
            {
                Answer(callback, Result.Failure("Not logged in"));
                return;
            }
            string path = query.Split('?')[0];
            int fieldsAt = query.IndexOf("fields=");
            var fields = new List<string>();
            if (fieldsAt >= 0)
                fields.AddRange(query.Substring(fieldsAt + 7).Split('&')[0].Split(','));
            string[] segments = path.Split('/');
            if (segments[0] != "me")
            {
                Answer(callback, Result.Failure("Unsupported path " + path));
                return;
            }
            if (segments.Length > 1)
                fields.Add(segments[1]);

            JsonData answer = new JsonData();
            answer["id"] = identity["id"].ToString();
            foreach (string field in fields)
            {
                string name = field.Split('.')[0];
                if (name == "friends")
                    answer["friends"] = Friends();
                else if (name == "picture")
                {
                    JsonData data = new JsonData();
                    data["url"] = identity.Keys.Contains("picture") ? identity["picture"].ToString() : "https://graph.facebook.com/" + answer["id"] + "/picture";
                    answer["picture"] = new JsonData();
                    answer["picture"]["data"] = data;
                }
                else if (name != "id" && identity.Keys.Contains(name))
                    answer[name] = identity[name];
            }
            Answer(callback, new Result(answer.ToJson(), null));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // No dialog is shown and no request is sent; every argument but callback is ignored
            // and the request id is the current tick count.
            Answer(callback, IsLoggedIn ? new Result("{\"request\":\"" + DateTime.UtcNow.Ticks + "\"}", null) : Result.Failure("Not logged in"));
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            // No share dialog is shown; the post id is the user id and the current tick count
            // joined by an underscore.
            Answer(callback, IsLoggedIn ? new Result("{\"postId\":\"" + identity["id"] + "_" + DateTime.UtcNow.Ticks + "\"}", null) : Result.Failure("Not logged in"));
        }

        static string ReadIdentity()
        {
            string file = Environment.GetEnvironmentVariable("FB_IDENTITY_FILE");
            if (string.IsNullOrEmpty(file))
                return "No Facebook account on this device (FB_IDENTITY_FILE is not set)";
            try
            {
                identity = JsonMapper.ToObject(File.ReadAllText(file));
            }
            catch (Exception e)
            {
                return "Facebook identity file unreadable: " + e.Message;
            }
            if (!identity.IsObject || !identity.Keys.Contains("id"))
                return "Facebook identity file has no id";
            return null;
        }

        static JsonData Friends()
        {
            JsonData list = new JsonData();
            list.SetJsonType(JsonType.Array);
            if (identity.Keys.Contains("friends") && identity["friends"].IsArray)
                foreach (JsonData friend in identity["friends"])
                    list.Add(friend);
            JsonData friends = new JsonData();
            friends["data"] = list;
            friends["summary"] = new JsonData();
            friends["summary"]["total_count"] = list.Count;
            return friends;
        }

        static void Answer<T>(FacebookDelegate<T> callback, Result result) where T : class, IResult
        {
            if (callback != null)
                Player.Post(() => callback(result as T));
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    public interface IAppRequestResult : IResult { }

    public interface IAppInviteResult : IResult { }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    class Result : ILoginResult, IGraphResult, IAppRequestResult, IAppInviteResult, IShareResult
    {
        public string Error { get; private set; }
        public string RawResult { get; private set; }
        /// <summary>
        /// Never cancelled here, since no dialog is shown.
        /// </summary>
        public bool Cancelled { get { return false; } }
        public string PostId { get; private set; }

        public Result(string raw, string error)
        {
            RawResult = raw;
            Error = error;
            if (raw != null && raw.Contains("\"postId\""))
                PostId = JsonMapper.ToObject(raw)["postId"].ToString();
        }

        public static Result Failure(string error)
        {
            JsonData raw = new JsonData();
            raw["error"] = error;
            return new Result(raw.ToJson(), error);
        }

        public override string ToString()
        {
            return RawResult;
        }
    }
}
