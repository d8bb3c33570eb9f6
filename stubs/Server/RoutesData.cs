// Stand-in for the game's servers: the data API (schedule, match, standings, articles, stars, purchases).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Routes
    {
        // Segments of a match: 0 pregame, 1 first half, 2 half time, 3 second half, 4 full time.
        static readonly string[][] SegmentTexts =
        {
            new[] { "Pre-game", "ما قبل المباراة", "Avant-match" },
            new[] { "1st Half", "الشوط الأول", "1re mi-temps" },
            new[] { "Half-time", "استراحة", "Mi-temps" },
            new[] { "2nd Half", "الشوط الثاني", "2e mi-temps" },
            new[] { "Full-time", "نهاية المباراة", "Fin du match" },
        };
        static readonly int[] SegmentOffset = { -60, 0, 45, 60, 105 };   // minutes from the kick-off
        static readonly int[] SportStart = { 0, 0, 45, 45, 90 };

        JsonObject Team(string id)
        {
            JsonObject t = db.Find("teams", id);
            return t == null ? null : new JsonObject { ["id"] = id, ["_id"] = id, ["name"] = Store.Copy(t["name"]), ["logo"] = Store.Str(t, "logo") };
        }

        /// <summary>The minute of play of a running match, from its start and state.</summary>
        static int Minute(JsonObject m)
        {
            int state = Store.Int(m, "state");
            if (Store.Bool(m, "completed"))
                return 90;
            if (state != 1 && state != 3)
                return state == 2 ? 45 : 0;
            DateTime segStart = Store.Time(m["start"]).AddMinutes(SegmentOffset[state]);
            return Math.Max(0, (int)(DateTime.UtcNow - segStart).TotalMinutes) + SportStart[state];
        }

        /// <summary>A match as the schedule lists it (ScheduledMatch).</summary>
        JsonObject ScheduleItem(JsonObject m)
        {
            if (m == null)
                return null;
            JsonObject c = db.Find("competitions", Store.Str(m, "competition"));
            return new JsonObject
            {
                ["_id"] = Store.Str(m, "_id"),
                ["home_team"] = Team(Store.Str(m, "home_team")),
                ["away_team"] = Team(Store.Str(m, "away_team")),
                ["competition"] = c == null ? null : new JsonObject { ["_id"] = Store.Str(c, "_id"), ["name"] = Store.Copy(c["name"]), ["graphics"] = Store.Copy(c["graphics"]) },
                ["start"] = Store.Str(m, "start"),
                ["state"] = Store.Int(m, "state"),
                ["time"] = Minute(m),
                ["completed"] = Store.Bool(m, "completed"),
                ["home_score"] = Store.Int(m, "home_score"),
                ["away_score"] = Store.Int(m, "away_score"),
                ["awayscore"] = Store.Int(m, "away_score"),
            };
        }

        /// <summary>The matches of the competitions played in the country.</summary>
        Reply Schedule(Request req)
        {
            string country = req["country"];
            HashSet<string> comps = new HashSet<string>(db.Rows("competitions").Where(c => Store.Strings(c["countries"]).Contains(country)).Select(c => Store.Str(c, "_id")));
            JsonArray list = new JsonArray();
            foreach (JsonObject m in db.Rows("matches").Where(m => comps.Contains(Store.Str(m, "competition"))).OrderBy(m => Store.Time(m["start"])))
                list.Add(ScheduleItem(m));
            return Reply.Json(list);
        }

        /// <summary>
        /// The match screen's answer for a user (LiveMatch): the match with its timeline of
        /// segments (up to its state, with their events), stats, head-to-head and settings, the
        /// user's played cards and score.
        /// </summary>
        Reply MatchForUser(Request req)
        {
            JsonObject m = db.Find("matches", req["mid"]);
            if (m == null)
                return Missing("Match");
            string uid = req["uid"];
            JsonObject data = ScheduleItem(m);
            data["server_time"] = Store.Iso(DateTime.UtcNow);
            DateTime start = Store.Time(m["start"]);
            JsonArray timeline = new JsonArray();
            List<JsonObject> events = m["events"] is JsonArray ev ? ev.OfType<JsonObject>().ToList() : new List<JsonObject>();
            for (int s = 0; s < SegmentTexts.Length; s++)
            {
                timeline.Add(new JsonObject
                {
                    ["text"] = new JsonObject { ["en"] = SegmentTexts[s][0], ["ar"] = SegmentTexts[s][1], ["fr"] = SegmentTexts[s][2] },
                    ["timed"] = s == 1 || s == 3,
                    ["start"] = Store.Iso(start.AddMinutes(SegmentOffset[s])),
                    ["sport_start_time"] = SportStart[s],
                    ["events"] = new JsonArray(events.Where(e => Store.Int(e, "state") == s).OrderBy(e => Store.Time(e["created"])).Select(e => Store.Copy(e)).ToArray()),
                });
            }
            data["timeline"] = timeline;
            data["stats"] = Store.Copy(m["stats"]) ?? new JsonArray();
            data["headtohead"] = Store.Copy(m["headtohead"]);
            data["settings"] = Store.Copy(m["settings"]) ?? new JsonObject { ["gameCards"] = new JsonObject() };

            JsonArray played = new JsonArray();
            foreach (JsonObject c in db.Rows("played").Where(c => Store.Str(c, "matchid") == req["mid"] && Store.Str(c, "userid") == uid))
                played.Add(CardView(c));
            return Reply.Json(new JsonObject { ["matchData"] = data, ["playedCards"] = played, ["userScore"] = Score(uid, req["mid"]) });
        }

        /// <summary>A user's points in a match: the points of the cards played there plus the recorded score.</summary>
        int Score(string uid, string mid)
        {
            int fromCards = db.Rows("played").Where(c => Store.Str(c, "userid") == uid && Store.Str(c, "matchid") == mid).Sum(c => Store.Int(c, "pointsAwarded"));
            JsonObject recorded = db.Rows("scores").FirstOrDefault(s => Store.Str(s, "user") == uid && Store.Str(s, "match") == mid);
            return fromCards + Store.Int(recorded, "score");
        }

        List<string> MatchesPlayed(string uid)
        {
            return db.Rows("played").Where(c => Store.Str(c, "userid") == uid).Select(c => Store.Str(c, "matchid"))
                .Concat(db.Rows("scores").Where(s => Store.Str(s, "user") == uid).Select(s => Store.Str(s, "match")))
                .Distinct().ToList();
        }

        /// <summary>
        /// A pushed live event applied to the match it names (room = match id). Answers the data to
        /// send: a timeline event gets the _id, created, state and timeline_event it lacks, a segment
        /// event the next segment, a card event (with a played card's id) the whole updated card.
        /// </summary>
        JsonNode ApplyLiveEvent(string name, string room, JsonNode data)
        {
            JsonObject m = db.Find("matches", room);
            if (m == null)
                return data;
            if (name == "GameEvent" && data is JsonObject e && e["type"] != null)
            {
                JsonObject stored = (JsonObject)e.DeepClone();
                if (stored["_id"] == null) stored["_id"] = db.NewId("ev");
                if (stored["created"] == null) stored["created"] = Store.Iso(DateTime.UtcNow);
                if (stored["state"] == null) stored["state"] = Store.Int(m, "state");
                if (stored["timeline_event"] == null) stored["timeline_event"] = true;
                if (!(m["events"] is JsonArray))
                    m["events"] = new JsonArray();
                ((JsonArray)m["events"]).Add(stored);
                if (Store.Str(stored, "type") == "Goal")
                {
                    string side = Store.Str(stored, "team") == "home_team" ? "home_score" : "away_score";
                    m[side] = Store.Int(m, side) + 1;
                }
                return stored.DeepClone();
            }
            else if (name == "SegmentEvent")
            {
                int state = Math.Min(4, Store.Int(m, "state") + 1);
                m["state"] = state;
                JsonObject d = data as JsonObject ?? new JsonObject();
                if (d["segment"] == null)
                {
                    JsonObject text = new JsonObject { ["en"] = SegmentTexts[state][0], ["ar"] = SegmentTexts[state][1], ["fr"] = SegmentTexts[state][2] };
                    d["segment"] = new JsonObject
                    {
                        ["timed"] = state == 1 || state == 3, ["start"] = Store.Iso(DateTime.UtcNow),
                        ["sport_start_time"] = SportStart[state], ["text"] = text, ["name"] = text.DeepClone(),
                    };
                }
                return d;
            }
            else if (data is JsonObject c && (c["id"] ?? c["_id"]) != null && db.Find("played", (c["id"] ?? c["_id"]).ToString()) is JsonObject card)
            {
                // A card event names a played card: the card takes it and the whole card is sent.
                string now = Store.Iso(DateTime.UtcNow);
                if (name == "CardWonEvent")
                {
                    card["status"] = 2;
                    card["wonTime"] = now;
                    card["terminationTime"] = now;
                    card["pointsAwarded"] = Store.Int(card, "startPoints") * (Store.Bool(card, "isDoublePoints") ? 2 : 1);
                }
                else if (name == "CardLostEvent")
                {
                    card["status"] = 2;
                    card["terminationTime"] = now;
                    card["pointsAwarded"] = 0;
                }
                else if (name == "CardResumedEvent")
                    card["resumeTime"] = now;
                else if (name == "PresetActivated")
                {
                    card["status"] = 1;
                    card["activationTime"] = now;
                }
                foreach (KeyValuePair<string, JsonNode> f in c)
                    if (f.Key != "id" && f.Key != "_id")
                        card[f.Key] = Store.Copy(f.Value);
                return CardView(card);
            }
            else if (name == "StatsEvent" && data is JsonArray)
                m["stats"] = data.DeepClone();
            else if (name == "Finalized")
            {
                m["state"] = 4;
                m["completed"] = true;
            }
            return data;
        }

        // ---- standings ----

        static JsonArray Ranked(JsonNode teams)
        {
            List<JsonObject> rows = teams is JsonArray a ? a.OfType<JsonObject>().Select(t => (JsonObject)t.DeepClone()).ToList() : new List<JsonObject>();
            foreach (JsonObject r in rows)
            {
                r["gamesPlayed"] = Store.Int(r, "wins") + Store.Int(r, "ties") + Store.Int(r, "losses");
                r["points"] = Store.Int(r, "wins") * 3 + Store.Int(r, "ties");
            }
            rows = rows.OrderByDescending(r => Store.Int(r, "points"))
                .ThenByDescending(r => Store.Int(r, "goalsFor") - Store.Int(r, "goalsAgainst"))
                .ThenByDescending(r => Store.Int(r, "goalsFor")).ToList();
            for (int i = 0; i < rows.Count; i++)
                rows[i]["rank"] = i + 1;
            return new JsonArray(rows.Cast<JsonNode>().ToArray());
        }

        /// <summary>A league's table (points and ranks from the results), or its groups and knockout rounds; "null" for an unknown league.</summary>
        Reply Standings(Request req)
        {
            JsonObject l = db.Find("leagues", req["league"], "competitionid");
            if (l == null)
                return Reply.Json(null);
            JsonObject o = new JsonObject { ["competitionid"] = Store.Str(l, "competitionid"), ["name"] = Store.Copy(l["name"]) };
            o["teams"] = Ranked(l["teams"]);
            JsonArray groups = new JsonArray();
            if (l["groups"] is JsonArray g)
                foreach (JsonObject group in g.OfType<JsonObject>())
                    groups.Add(new JsonObject { ["name"] = Store.Copy(group["name"]), ["teams"] = Ranked(group["teams"]) });
            o["groups"] = groups;
            JsonArray rounds = new JsonArray();
            if (l["knockouts"] is JsonObject k && k["rounds"] is JsonArray kr)
                foreach (JsonObject round in kr.OfType<JsonObject>())
                    rounds.Add(new JsonObject
                    {
                        ["name"] = Store.Copy(round["name"]),
                        ["events"] = new JsonArray(Store.Strings(round["events"]).Select(id => (JsonNode)ScheduleItem(db.Find("matches", id))).Where(x => x != null).ToArray())
                    });
            o["knockouts"] = new JsonObject { ["rounds"] = rounds };
            return Reply.Json(o);
        }

        // ---- articles ----

        /// <summary>Articles of the type asked (and related to the match asked), newest first, at most limit.</summary>
        Reply ArticleSearch(Request req)
        {
            string type = req.BodyString("type"), related = req.BodyString("related");
            int limit = Store.Int(req.Body, "limit", 30);
            JsonArray list = new JsonArray();
            foreach (JsonObject a in db.Rows("articles")
                .Where(a => string.IsNullOrEmpty(type) || Store.Str(a, "type") == type)
                .Where(a => string.IsNullOrEmpty(related) || Store.Strings(a["related"]).Contains(related))
                .OrderByDescending(a => Store.Time(a["publishDate"])).Take(limit <= 0 ? 30 : limit))
            {
                JsonObject o = (JsonObject)a.DeepClone();
                ((JsonObject)o["publication"]).Remove("body");
                list.Add(o);
            }
            return Reply.Json(list);
        }

        /// <summary>The article as a page in the language asked (English when it has none).</summary>
        Reply ArticleRender(Request req)
        {
            JsonObject a = db.Find("articles", req["id"]);
            if (a == null)
                return Missing("Article");
            Func<string, string> pick = key =>
            {
                JsonNode d = a["publication"][key];
                return d == null ? "" : (d[req["lang"]] ?? d["en"])?.ToString() ?? "";
            };
            string dir = req["lang"] == "ar" ? "rtl" : "ltr";
            return Reply.Html("<!DOCTYPE html><html dir=\"" + dir + "\"><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(pick("title")) +
                "</title></head><body><h1>" + pick("title") + "</h1><img src=\"" + Store.Str(a, "photo") + "\"/>" + pick("body") + "</body></html>");
        }

        // ---- stars ----

        Reply Stars(Request req)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject s in db.Rows("stars").OrderBy(s => Store.Int(s, "rank")))
            {
                JsonObject u = db.Find("users", Store.Str(s, "user"));
                if (u == null)
                    continue;
                list.Add(new JsonObject { ["rank"] = Store.Int(s, "rank"), ["user"] = PublicUser(u), ["titles"] = Store.Copy(s["titles"]) });
            }
            return Reply.Json(list);
        }

        // ---- purchases ----

        /// <summary>Records a purchase; answers {"status":"success","data":{...,"_id"}}.</summary>
        Reply PostPurchase(Request req)
        {
            JsonObject p = req.Body as JsonObject;
            if (p == null)
                return Reply.Text(400, "A purchase is required");
            p = (JsonObject)p.DeepClone();
            p["_id"] = db.NewId("pur");
            p["id"] = Store.Str(p, "_id");
            p["created"] = Store.Iso(DateTime.UtcNow);
            db.Table("purchases").Add(p);
            return Reply.Json(new JsonObject { ["status"] = "success", ["data"] = p.DeepClone() });
        }

        Reply PutPurchase(Request req)
        {
            JsonObject p = db.Find("purchases", req["id"]);
            if (p == null)
                return Missing("Purchase");
            if (req.Body is JsonObject body)
                foreach (KeyValuePair<string, JsonNode> f in body)
                    if (f.Key != "_id" && f.Key != "id" && f.Key != "created")
                        p[f.Key] = Store.Copy(f.Value);
            p["updated"] = Store.Iso(DateTime.UtcNow);
            return Reply.Json(new JsonObject { ["status"] = "success", ["data"] = p.DeepClone() });
        }

        /// <summary>keyword=field:value,field:value (all must match); answers {"data":[...]}.</summary>
        Reply SearchPurchases(Request req)
        {
            string keyword;
            req.Query.TryGetValue("keyword", out keyword);
            List<string[]> terms = (keyword ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Split(':', 2)).Where(t => t.Length == 2).ToList();
            JsonArray found = new JsonArray();
            foreach (JsonObject p in db.Rows("purchases").Where(p => terms.All(t => string.Equals(Store.Str(p, t[0]), t[1], StringComparison.OrdinalIgnoreCase))))
                found.Add(p.DeepClone());
            return Reply.Json(new JsonObject { ["status"] = "success", ["data"] = found });
        }

        /// <summary>Store subscription check: expired (2) unless a test set ServerHost.BillingPaid.</summary>
        Reply VerifySubscription(Request req)
        {
            // Only ServerHost.BillingPaid decides this answer and the posted purchase data other
            // than "store" is never read, whereas a real store subscription check judges the
            // purchase it is given; set, it is valid for seven more days, unset, it expired a day
            // ago.
            DateTime end = ServerHost.BillingPaid ? DateTime.UtcNow.AddDays(7) : DateTime.UtcNow.AddDays(-1);
            return Reply.Json(new JsonObject
            {
                ["status"] = "success",
                ["data"] = new JsonObject
                {
                    ["store"] = req.BodyString("store"),
                    ["subscriptionStatus"] = end > DateTime.UtcNow ? 1 : 2,
                    ["validUntil"] = Store.Iso(end),
                }
            });
        }

        Reply PrizeQuestions(Request req)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject q in db.Rows("questions").Where(q => Store.Str(q, "match") == req["mid"]))
            {
                JsonObject o = (JsonObject)q.DeepClone();
                o.Remove("match");
                list.Add(o);
            }
            return Reply.Json(list);
        }
    }
}
