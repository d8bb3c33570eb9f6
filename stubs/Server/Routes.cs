// Stand-in for the game's servers: the routing table, the settings, users and live-push endpoints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// Every endpoint, one line each. Paths are those of the APIs of the settings answer
    /// (http://127.0.0.1:port/{api}/...) and of the fixed hosts the scripts name.
    /// </summary>
    public partial class Routes
    {
        public static readonly string[] Apis = { "data", "users", "leaderpay", "polls", "gamecards", "tpay_subscriptions", "tpay_direct_billing", "tpay_avalaible_operators" };
        public static readonly string[] TpayBases = { "tpay_subscriptions", "tpay_direct_billing" };

        readonly ServerHost host;
        Store db { get { return host.Data; } }

        Routes(ServerHost host) { this.host = host; }

        public static void Register(Router r, ServerHost host)
        {
            Routes s = new Routes(host);
            // settings server (https://settings-server.example/<build>)
            r.Add("GET", "/settings/{build}", s.Settings);
            // live events
            r.Add("POST", "/live/push", s.LivePush);
            // users
            r.Add("POST", "/users/login", s.Login);
            r.Add("GET", "/users/search/{name}", s.SearchUsers);
            r.Add("GET", "/users/{id}/stats", s.UserStats);
            r.Add("GET", "/users/{id}/messages", s.Messages);
            r.Add("POST", "/users/{id}/messages", s.SendMessage);
            r.Add("DELETE", "/users/{id}/messages/{mid}", s.DeleteMessage);
            r.Add("GET", "/users/{id}/block/{target}/{value}", s.Block);
            r.Add("GET", "/users/{id}/match/{mid}/prizeseligible/{value}", s.PrizesEligible);
            r.Add("PUT", "/users/{id}", s.PutUser);
            // data
            r.Add("GET", "/data/schedule/country/{country}", s.Schedule);
            r.Add("GET", "/data/match/{mid}/user/{uid}", s.MatchForUser);
            r.Add("GET", "/data/match/{mid}/user/{uid}/gamecards", s.MatchForUser);
            r.Add("GET", "/data/standings/{league}", s.Standings);
            r.Add("POST", "/data/articles/search", s.ArticleSearch);
            r.Add("GET", "/data/articles/{id}/render/{lang}", s.ArticleRender);
            r.Add("GET", "/data/stars", s.Stars);
            r.Add("POST", "/data/purchase", s.PostPurchase);
            r.Add("PUT", "/data/purchase/{id}", s.PutPurchase);
            r.Add("GET", "/data/purchases/search", s.SearchPurchases);
            r.Add("POST", "/data/subscriptions/verify", s.VerifySubscription);
            r.Add("GET", "/data/inquestions/{mid}/match", s.PrizeQuestions);
            // leaderpay
            r.Add("GET", "/leaderpay/leaderboards/{uid}/{scope}/match/{mid}", s.MatchBoard);
            r.Add("POST", "/leaderpay/leaderboards/{uid}/friends/match/{mid}", s.MatchBoard);
            r.Add("POST", "/leaderpay/leaderboards/{uid}", s.ObjectBoard);
            r.Add("GET", "/leaderpay/leaderboards/{uid}/{country}/match/{mid}/mini", s.MiniBoard);
            r.Add("GET", "/leaderpay/pools/forgame/{mid}/{country}", s.PoolsForGame);
            r.Add("GET", "/leaderpay/pools/for/country/{country}", s.BoardsForCountry);
            // polls
            r.Add("GET", "/polls/{mid}/tag/{uid}/user", s.Polls);
            r.Add("POST", "/polls/{pollId}/vote", s.Vote);
            // gamecards
            r.Add("GET", "/gamecards/time", s.Time);
            r.Add("GET", "/gamecards/{mid}/user/{uid}", s.PlayableCards);
            r.Add("POST", "/gamecards/{mid}/user/{uid}", s.PlayCard);
            r.Add("POST", "/gamecards/{cardId}/specials", s.PlaySpecial);
            // TPay billing
            r.Add("POST", "/tpay_avalaible_operators", s.Operators);
            r.Add("POST", "/tpay_direct_billing/{op}", s.DirectBilling);
            r.Add("POST", "/tpay_subscriptions/{op}", s.Subscriptions);
            // social feed (https://social-feed.example/search?q=...)
            r.Add("GET", "/social/search", s.SocialSearch);
        }

        static Reply Missing(string what) { return Reply.Text(404, what + " not found"); }

        // ---- settings ----

        /// <summary>
        /// settings.json of the data folder, or the file named by env GAME_SERVER_SETTINGS (a path,
        /// or a name such as "maintenance" for settings-maintenance.json); read at every request.
        /// Every build's apis point at this server.
        /// </summary>
        Reply Settings(Request req)
        {
            string file = Path.Combine(db.Dir, "settings.json");
            string other = Environment.GetEnvironmentVariable("GAME_SERVER_SETTINGS");
            if (!string.IsNullOrEmpty(other))
                file = File.Exists(other) ? other : Path.Combine(db.Dir, "settings-" + other + ".json");
            JsonObject settings = (JsonObject)db.Load(file);
            foreach (KeyValuePair<string, JsonNode> build in (JsonObject)settings["build_settings"])
            {
                JsonObject apis = new JsonObject();
                foreach (string api in Apis)
                    apis[api] = host.BaseUrl + "/" + api + (TpayBases.Contains(api) ? "/" : "");
                apis["live"] = "ws://127.0.0.1:" + host.Port + "/live";
                build.Value["apis"] = apis;
            }
            return Reply.Json(settings);
        }

        // ---- live ----

        /// <summary>
        /// Pushes {"event","room","data"} to the room's subscribers. The match that the room names
        /// takes the event too (a timeline event and its goal, a segment, stats, the end).
        /// </summary>
        Reply LivePush(Request req)
        {
            string name = req.BodyString("event"), room = req.BodyString("room");
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(room))
                return Reply.Text(400, "event and room are required");
            JsonNode data = ApplyLiveEvent(name, room, req.Body["data"]);
            return Reply.Json(new JsonObject { ["delivered"] = host.Push(name, room, data) });
        }

        // ---- users ----

        /// <summary>
        /// The signed-in user's own view: every field but the password, with the server time. Paid
        /// state (a paid customer, an Active subscription, unlocked matches) only while a test set BillingPaid.
        /// </summary>
        JsonObject OwnUser(JsonObject u)
        {
            JsonObject o = (JsonObject)u.DeepClone();
            if (!ServerHost.BillingPaid)
            {
                o["customerType"] = "free";
                o["unlockedmatches"] = new JsonArray();
                if (Store.Int(o["subscription"], "state") == 1)
                    o["subscription"] = null;
            }
            o.Remove("password");
            o.Remove("admin");
            o.Remove("online");
            o.Remove("prizeseligible");
            o.Remove("visits");
            o["server_time"] = Store.Iso(DateTime.UtcNow);
            return o;
        }

        /// <summary>What others see of a user.</summary>
        static JsonObject PublicUser(JsonObject u)
        {
            return new JsonObject
            {
                ["_id"] = Store.Str(u, "_id"), ["username"] = Store.Str(u, "username"),
                ["picture"] = Store.Str(u, "picture"), ["country"] = Store.Str(u, "country")
            };
        }

        JsonObject UserByName(string name)
        {
            return db.Rows("users").FirstOrDefault(u => string.Equals(Store.Str(u, "username"), name, StringComparison.OrdinalIgnoreCase));
        }

        JsonObject UserByToken(string token)
        {
            return string.IsNullOrEmpty(token) ? null : db.Find("users", token, "token");
        }

        /// <summary>
        /// {"username","password"}, {"token"}, {"social_id"}, or an admin's {"username","token"}
        /// (an admin's token signs in as the named user). 401 otherwise.
        /// </summary>
        Reply Login(Request req)
        {
            string username = req.BodyString("username"), password = req.BodyString("password");
            string token = req.BodyString("token"), social = req.BodyString("social_id");
            JsonObject user = null;
            if (!string.IsNullOrEmpty(username) && password != null)
            {
                user = UserByName(username);
                if (user != null && Store.Str(user, "password") != password)
                    user = null;
            }
            else if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(token))
            {
                JsonObject by = UserByToken(token);
                JsonObject named = UserByName(username);
                if (by != null && named != null && (Store.Bool(by, "admin") || by == named))
                    user = named;
            }
            else if (!string.IsNullOrEmpty(token))
                user = UserByToken(token);
            else if (!string.IsNullOrEmpty(social))
                user = db.Find("users", social, "social_id");

            if (user == null)
                return Reply.Text(401, "Wrong username or password");
            return Reply.Json(OwnUser(user));
        }

        Reply SearchUsers(Request req)
        {
            string name = req["name"].ToLowerInvariant();
            JsonArray found = new JsonArray();
            foreach (JsonObject u in db.Rows("users").Where(u => (Store.Str(u, "username") ?? "").ToLowerInvariant().Contains(name)))
                found.Add(PublicUser(u));
            return Reply.Json(found);
        }

        /// <summary>
        /// Merges the posted fields into the user. "name" is the username; a social id already
        /// linked to another user is refused (409). A saved subscription sets the customer type: "paid"
        /// while it is Active (state 1), else "free".
        /// </summary>
        Reply PutUser(Request req)
        {
            JsonObject u = db.Find("users", req["id"]);
            if (u == null)
                return Missing("User");
            JsonObject body = req.Body as JsonObject;
            if (body == null)
                return Reply.Text(400, "A JSON object is required");
            string social = req.BodyString("social_id");
            if (!string.IsNullOrEmpty(social) && db.Rows("users").Any(o => o != u && Store.Str(o, "social_id") == social))
                return Reply.Text(409, "This Facebook account is already connected to another user");
            string newName = req.BodyString("name") ?? req.BodyString("username");
            if (!string.IsNullOrEmpty(newName) && db.Rows("users").Any(o => o != u && string.Equals(Store.Str(o, "username"), newName, StringComparison.OrdinalIgnoreCase)))
                return Reply.Text(409, "This username is taken");

            foreach (KeyValuePair<string, JsonNode> field in body)
            {
                if (field.Key == "_id" || field.Key == "token" || field.Key == "admin")
                    continue;
                u[field.Key == "name" ? "username" : field.Key] = Store.Copy(field.Value);
            }
            if (body.ContainsKey("subscription"))
                u["customerType"] = Store.Int(u["subscription"], "state") == 1 ? "paid" : "free";
            return Reply.Json(OwnUser(u));
        }

        /// <summary>A profile: the user with level, achievements (progress from the stats), stats computed from the played cards, ranking records and online state.</summary>
        Reply UserStats(Request req)
        {
            JsonObject u = db.Find("users", req["id"]);
            if (u == null)
                return Reply.Json(new JsonObject { ["user"] = null, ["message"] = "User not found" }, 404);

            string uid = Store.Str(u, "_id");
            List<JsonObject> cards = db.Rows("played").Where(c => Store.Str(c, "userid") == uid).ToList();
            Func<JsonObject, bool> won = c => Store.Int(c, "status") == 2 && Store.Int(c, "pointsAwarded") > 0;
            Func<string, List<JsonObject>> ofType = t => cards.Where(c => Store.Str(c, "cardType") == t).ToList();
            JsonObject stats = new JsonObject
            {
                ["cardsPlayed"] = cards.Count, ["cardsWon"] = cards.Count(won),
                ["instantCardsPlayed"] = ofType("Instant").Count, ["instantCardsWon"] = ofType("Instant").Count(won),
                ["presetinstantCardsPlayed"] = ofType("PresetInstant").Count, ["presetinstantCardsWon"] = ofType("PresetInstant").Count(won),
                ["overallCardsPlayed"] = ofType("Overall").Count, ["overallCardsWon"] = ofType("Overall").Count(won),
            };
            List<string> matches = MatchesPlayed(uid);
            stats["matchesPlayed"] = matches.Count;
            stats["matchesVisited"] = matches.Count + Store.Int(u, "visits");
            stats["pointsPerGame"] = matches.Count == 0 ? 0 : matches.Sum(m => Score(uid, m)) / matches.Count;

            JsonArray achievements = new JsonArray();
            foreach (JsonObject a in db.Rows("achievements"))
            {
                int total = Store.Int(a, "total", 1);
                achievements.Add(new JsonObject
                {
                    ["icon"] = Store.Str(a, "icon"), ["title"] = Store.Copy(a["title"]), ["text"] = Store.Copy(a["text"]),
                    ["total"] = total, ["has"] = Math.Min(total, Store.Int(stats, Store.Str(a, "stat")))
                });
            }

            JsonObject ranking = new JsonObject { ["bestRank"] = 9999, ["bestScore"] = 0 };
            foreach (string mid in matches)
            {
                int rank = Board(mid, null).FindIndex(row => Store.Str(row, "_id") == uid) + 1;
                int score = Score(uid, mid);
                if (rank > 0 && rank < Store.Int(ranking, "bestRank"))
                {
                    ranking["bestRank"] = rank;
                    ranking["bestRankMatch"] = ScheduleItem(db.Find("matches", mid));
                }
                if (score > Store.Int(ranking, "bestScore"))
                {
                    ranking["bestScore"] = score;
                    ranking["bestScoreMatch"] = ScheduleItem(db.Find("matches", mid));
                }
            }

            JsonObject profile = PublicUser(u);
            profile["level"] = u["level"] == null ? 0 : Store.Copy(u["level"]);
            profile["achievements"] = achievements;
            profile["stats"] = stats;
            profile["rankingStats"] = ranking;
            profile["isOnline"] = Store.Bool(u, "online");

            // Everyone's success rates, and the user's points in the last five matches played.
            List<JsonObject> all = db.Rows("played").Where(c => Store.Int(c, "status") == 2).ToList();
            Func<Func<JsonObject, bool>, double> rate = f =>
            {
                List<JsonObject> some = all.Where(f).ToList();
                return some.Count == 0 ? 0 : Math.Round(some.Count(won) * 100.0 / some.Count, 1);
            };
            JsonObject rates = new JsonObject
            {
                ["successPercent"] = rate(c => true),
                ["overallSuccessPercent"] = rate(c => Store.Str(c, "cardType") == "Overall"),
                ["instantSuccessPercent"] = rate(c => Store.Str(c, "cardType") != "Overall"),
            };
            List<string> last = matches.Select(m => db.Find("matches", m)).Where(m => m != null)
                .OrderByDescending(m => Store.Time(m["start"])).Take(5).Select(m => Store.Str(m, "_id")).ToList();
            return Reply.Json(new JsonObject
            {
                ["user"] = profile, ["all"] = rates,
                ["lastmatches"] = new JsonArray(last.Select(m => (JsonNode)Score(uid, m)).ToArray()),
                ["pointsPerGame"] = Store.Int(stats, "pointsPerGame"),
            });
        }

        /// <summary>The user's messages (and those sent to all) that the user has not deleted, newest first.</summary>
        Reply Messages(Request req)
        {
            JsonObject u = db.Find("users", req["id"]);
            if (u == null)
                return Missing("User");
            string uid = req["id"];
            JsonArray list = new JsonArray();
            foreach (JsonObject m in db.Rows("messages")
                .Where(m => (Store.Str(m, "to") == uid || Store.Str(m, "to") == "all") && !Store.Strings(m["deletedBy"]).Contains(uid))
                .OrderByDescending(m => Store.Time(m["created"])))
            {
                JsonObject o = (JsonObject)m.DeepClone();
                o.Remove("to");
                o.Remove("deletedBy");
                list.Add(o);
            }
            return Reply.Json(list);
        }

        /// <summary>A taunt {"from":{_id,username,picture},"term"} put in the user's mail box.</summary>
        Reply SendMessage(Request req)
        {
            string term = req.BodyString("term");
            JsonObject from = req.Body == null ? null : req.Body["from"] as JsonObject;
            if (db.Find("users", req["id"]) == null || from == null || string.IsNullOrEmpty(term))
                return db.Find("users", req["id"]) == null ? Missing("User") : Reply.Text(400, "from and term are required");
            string name = Store.Str(from, "username");
            JsonObject m = new JsonObject
            {
                ["_id"] = db.NewId("msg"), ["to"] = req["id"], ["from"] = from.DeepClone(), ["term"] = term, ["welcome"] = false,
                ["created"] = Store.Iso(DateTime.UtcNow), ["img"] = Store.Str(from, "picture"),
                ["title"] = new JsonObject { ["en"] = name, ["ar"] = name, ["fr"] = name },
                ["msg"] = new JsonObject { ["en"] = term, ["ar"] = term, ["fr"] = term },
            };
            db.Table("messages").Add(m);
            return Reply.Json(m.DeepClone());
        }

        Reply DeleteMessage(Request req)
        {
            string uid = req["id"];
            JsonObject m = db.Find("messages", req["mid"]);
            if (m == null || (Store.Str(m, "to") != uid && Store.Str(m, "to") != "all") || Store.Strings(m["deletedBy"]).Contains(uid))
                return Missing("Message");
            if (Store.Str(m, "to") == uid)
                db.Table("messages").Remove(m);
            else
            {
                if (!(m["deletedBy"] is JsonArray))
                    m["deletedBy"] = new JsonArray();
                ((JsonArray)m["deletedBy"]).Add(uid);
            }
            return Reply.Json(new JsonObject { ["deleted"] = req["mid"] });
        }

        /// <summary>Adds or removes the target in the user's blocked list; answers {"blocked":"true"|"false"}.</summary>
        Reply Block(Request req)
        {
            JsonObject u = db.Find("users", req["id"]);
            if (u == null || db.Find("users", req["target"]) == null)
                return Missing("User");
            bool block = req["value"] == "true";
            List<string> blocked = Store.Strings(u["blockedusers"]);
            blocked.Remove(req["target"]);
            if (block)
                blocked.Add(req["target"]);
            u["blockedusers"] = new JsonArray(blocked.Select(b => (JsonNode)b).ToArray());
            return Reply.Json(new JsonObject { ["blocked"] = block ? "true" : "false" });
        }

        Reply PrizesEligible(Request req)
        {
            JsonObject u = db.Find("users", req["id"]);
            if (u == null)
                return Missing("User");
            if (!(u["prizeseligible"] is JsonObject))
                u["prizeseligible"] = new JsonObject();
            bool eligible = req["value"] == "true";
            u["prizeseligible"][req["mid"]] = eligible;
            return Reply.Json(new JsonObject { ["user"] = req["id"], ["match"] = req["mid"], ["eligible"] = eligible });
        }
    }
}
