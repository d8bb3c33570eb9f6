// Stand-in for the game's servers: leaderboards and pools, polls, game cards, the TPay billing provider and the social feed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Routes
    {
        // ---- leaderboards ----

        /// <summary>Every user's points over the matches, highest first (only users with points there), limited to the given users when set.</summary>
        List<JsonObject> Board(IEnumerable<string> matchIds, HashSet<string> only)
        {
            List<string> mids = matchIds.ToList();
            List<JsonObject> rows = new List<JsonObject>();
            foreach (JsonObject u in db.Rows("users"))
            {
                string uid = Store.Str(u, "_id");
                if (only != null && !only.Contains(uid))
                    continue;
                if (!mids.Any(m => MatchesPlayed(uid).Contains(m)))
                    continue;
                rows.Add(new JsonObject
                {
                    ["_id"] = uid, ["name"] = Store.Str(u, "username"), ["pic"] = Store.Str(u, "picture"),
                    ["level"] = u["level"] == null ? 0 : Store.Copy(u["level"]), ["score"] = mids.Sum(m => Score(uid, m)),
                });
            }
            rows = rows.OrderByDescending(r => Store.Int(r, "score")).ThenBy(r => Store.Str(r, "name")).ToList();
            for (int i = 0; i < rows.Count; i++)
                rows[i]["rank"] = i + 1;
            return rows;
        }

        List<JsonObject> Board(string mid, HashSet<string> only)
        {
            return Board(new[] { mid }, only);
        }

        /// <summary>The Leaderboard answer: the asking user's row (rank 0 and no points when not on the board), the rows, the sponsor.</summary>
        JsonObject BoardReply(string uid, List<JsonObject> rows, JsonNode sponsor)
        {
            JsonObject own = rows.FirstOrDefault(r => Store.Str(r, "_id") == uid);
            if (own == null)
            {
                JsonObject u = db.Find("users", uid);
                own = new JsonObject
                {
                    ["_id"] = uid, ["name"] = Store.Str(u, "username"), ["pic"] = Store.Str(u, "picture"),
                    ["level"] = u == null || u["level"] == null ? 0 : Store.Copy(u["level"]), ["score"] = 0, ["rank"] = 0,
                };
            }
            return new JsonObject
            {
                ["user"] = own.DeepClone(),
                ["leaderboad"] = new JsonArray(rows.Select(r => r.DeepClone()).ToArray()),
                ["sponsor"] = Store.Copy(sponsor),
            };
        }

        /// <summary>The users (and the asking user) whose social ids are in the posted "friends"; null when none were posted.</summary>
        HashSet<string> Friends(Request req, string uid)
        {
            JsonNode list = req.Body == null ? null : req.Body["friends"];
            if (!(list is JsonArray))
                return null;
            List<string> ids = Store.Strings(list).Where(i => i != "").ToList();
            HashSet<string> users = new HashSet<string>(db.Rows("users").Where(u => ids.Contains(Store.Str(u, "social_id") ?? "")).Select(u => Store.Str(u, "_id")));
            users.Add(uid);
            return users;
        }

        /// <summary>A match's board: GET for everyone, POST {"friends":[social ids]} for the friends.</summary>
        Reply MatchBoard(Request req)
        {
            if (db.Find("matches", req["mid"]) == null)
                return Missing("Match");
            return Reply.Json(BoardReply(req["uid"], Board(req["mid"], req.Method == "POST" ? Friends(req, req["uid"]) : null), null));
        }

        /// <summary>
        /// A posted leaderboard object: the points of the matches that start between its starts
        /// and ends (of its competition when it has one), for everyone or for the posted friends.
        /// </summary>
        Reply ObjectBoard(Request req)
        {
            string id = req.BodyString("_id");
            JsonObject stored = db.Find("leaderboards", id);
            if (stored == null)
                return Missing("Leaderboard");
            DateTime starts = req.Body["starts"] != null ? Store.Time(req.Body["starts"]) : Store.Time(stored["starts"]);
            DateTime ends = req.Body["ends"] != null ? Store.Time(req.Body["ends"]) : Store.Time(stored["ends"]);
            string competition = Store.Str(stored, "competition");
            IEnumerable<string> mids = db.Rows("matches")
                .Where(m => Store.Time(m["start"]) >= starts && Store.Time(m["start"]) <= ends)
                .Where(m => competition == null || Store.Str(m, "competition") == competition)
                .Select(m => Store.Str(m, "_id"));
            return Reply.Json(BoardReply(req["uid"], Board(mids, Friends(req, req["uid"])), stored["sponsor"]));
        }

        /// <summary>The match board around the user: the first three and the user's own row (LeaderMini, EndMatchCtrl).</summary>
        Reply MiniBoard(Request req)
        {
            if (db.Find("matches", req["mid"]) == null)
                return Missing("Match");
            List<JsonObject> rows = Board(req["mid"], null);
            JsonObject reply = BoardReply(req["uid"], rows.Take(3).ToList(), null);
            JsonObject own = rows.FirstOrDefault(r => Store.Str(r, "_id") == req["uid"]);
            if (own != null)
                reply["user"] = own.DeepClone();
            reply["total"] = rows.Count;
            return Reply.Json(reply);
        }

        /// <summary>The prize pools of a match for a country (a list; the match screen takes the first).</summary>
        Reply PoolsForGame(Request req)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject p in db.Rows("pools").Where(p => Store.Str(p, "game") == req["mid"] && Store.Strings(p["countries"]).Contains(req["country"])))
                list.Add(p.DeepClone());
            return Reply.Json(list);
        }

        /// <summary>The country's leaderboards (LeaderboardObject), active or not.</summary>
        Reply BoardsForCountry(Request req)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject l in db.Rows("leaderboards").Where(l => Store.Strings(l["countries"]).Contains(req["country"])))
            {
                JsonObject o = (JsonObject)l.DeepClone();
                o.Remove("countries");
                list.Add(o);
            }
            return Reply.Json(list);
        }

        // ---- polls ----

        /// <summary>A poll as a user sees it: percentages from the votes, the user's answer.</summary>
        static JsonObject PollView(JsonObject p, string uid)
        {
            JsonObject voters = p["voters"] as JsonObject ?? new JsonObject();
            List<JsonObject> answers = p["answers"] is JsonArray a ? a.OfType<JsonObject>().ToList() : new List<JsonObject>();
            int total = answers.Sum(x => Store.Int(x, "votes"));
            JsonArray shown = new JsonArray();
            foreach (JsonObject x in answers)
                shown.Add(new JsonObject
                {
                    ["_id"] = Store.Str(x, "_id"), ["text"] = Store.Copy(x["text"]), ["img"] = Store.Str(x, "img"),
                    ["percent"] = total == 0 ? 0 : (int)Math.Round(Store.Int(x, "votes") * 100.0 / total),
                });
            string answered = uid != null && voters[uid] != null ? voters[uid].ToString() : null;
            return new JsonObject
            {
                ["_id"] = Store.Str(p, "_id"), ["text"] = Store.Copy(p["text"]), ["answers"] = shown,
                ["active"] = Store.Bool(p, "active"), ["sponsor"] = Store.Copy(p["sponsor"]),
                ["hasAnswered"] = answered, ["hasAlreadyVoted"] = answered == null ? 0 : 1,
            };
        }

        Reply Polls(Request req)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject p in db.Rows("polls").Where(p => Store.Str(p, "match") == req["mid"]))
                list.Add(PollView(p, req["uid"]));
            return Reply.Json(list);
        }

        /// <summary>{"userid","answerid"}: counts the vote (one per user; a second one changes nothing) and answers the poll.</summary>
        Reply Vote(Request req)
        {
            JsonObject p = db.Find("polls", req["pollId"]);
            if (p == null)
                return Missing("Poll");
            string uid = req.BodyString("userid"), answerId = req.BodyString("answerid");
            JsonObject answer = p["answers"] is JsonArray a ? a.OfType<JsonObject>().FirstOrDefault(x => Store.Str(x, "_id") == answerId) : null;
            if (string.IsNullOrEmpty(uid) || answer == null)
                return Reply.Text(400, "userid and a known answerid are required");
            if (!Store.Bool(p, "active"))
                return Reply.Text(409, "This poll is closed");
            if (!(p["voters"] is JsonObject))
                p["voters"] = new JsonObject();
            if (p["voters"][uid] == null)
            {
                p["voters"][uid] = answerId;
                answer["votes"] = Store.Int(answer, "votes") + 1;
            }
            return Reply.Json(PollView(p, uid));
        }

        // ---- game cards ----

        Reply Time(Request req)
        {
            return Reply.Json(new JsonObject { ["time"] = Store.Iso(DateTime.UtcNow) });
        }

        /// <summary>A played card (PlayCard): its definition's title, text, icon and options with the play's fields.</summary>
        JsonObject CardView(JsonObject played)
        {
            JsonObject def = db.Find("cards", Store.Str(played, "gamecardDefinitionId"), "id");
            JsonObject o = def == null ? new JsonObject() : (JsonObject)def.DeepClone();
            foreach (KeyValuePair<string, JsonNode> f in played)
                o[f.Key] = Store.Copy(f.Value);
            o["gamecardDefenitionId"] = Store.Str(played, "gamecardDefinitionId");
            JsonObject specials = o["specials"] as JsonObject ?? new JsonObject();
            foreach (string special in new[] { "DoublePoints", "DoubleTime" })
                if (specials[special] == null)
                    specials[special] = new JsonObject { ["_id"] = null, ["creationTime"] = null, ["activationTime"] = null, ["activationLatency"] = 0, ["status"] = 0 };
            o["specials"] = specials;
            return o;
        }

        /// <summary>The cards a user can still play in the match (definitions with their options); none once the user's cards are used up.</summary>
        Reply PlayableCards(Request req)
        {
            JsonObject m = db.Find("matches", req["mid"]);
            if (m == null)
                return Missing("Match");
            JsonArray list = new JsonArray();
            if (CardsLeft(m, req["uid"]) > 0)
                foreach (JsonObject c in db.Rows("cards"))
                {
                    JsonObject o = (JsonObject)c.DeepClone();
                    o["_id"] = Store.Str(c, "id");
                    o["gamecardDefenitionId"] = Store.Str(c, "id");
                    o["status"] = 0;
                    list.Add(o);
                }
            return Reply.Json(list);
        }

        /// <summary>How many more cards the user may play: the match's total, or the free-user cap of its rules for a user who is neither paid nor has unlocked the match (paid only while a test set BillingPaid).</summary>
        int CardsLeft(JsonObject m, string uid)
        {
            JsonNode settings = m["settings"];
            int total = Store.Int(settings == null ? null : settings["gameCards"], "totalcards");
            JsonObject u = db.Find("users", uid);
            JsonNode rules = settings == null ? null : settings["matchRules"];
            bool vip = u != null && ServerHost.BillingPaid && ((Store.Str(u, "customerType") == "paid" && Store.Int(u["subscription"], "state") == 1)
                || Store.Strings(u["unlockedmatches"]).Contains(Store.Str(m, "_id")));
            if (!vip && rules != null && Store.Bool(rules, "freeUserCardsCap"))
                total = Store.Int(rules, "freeUserCardsLimit");
            int used = db.Rows("played").Count(c => Store.Str(c, "matchid") == Store.Str(m, "_id") && Store.Str(c, "userid") == uid);
            return total - used;
        }

        /// <summary>
        /// {"userid","matchid","gamecardDefinitionId","optionId","minute","segment"}: plays the card
        /// (refused when the match is over, no cards are left, or none of its type); answers the played card,
        /// a preset one waiting (status 0) until its preset is activated.
        /// </summary>
        Reply PlayCard(Request req)
        {
            JsonObject m = db.Find("matches", req["mid"]);
            JsonObject u = db.Find("users", req["uid"]);
            if (m == null || u == null)
                return Missing(m == null ? "Match" : "User");
            if (!string.IsNullOrEmpty(req.Token) && Store.Str(u, "token") != req.Token)
                return Reply.Text(403, "Not your account");
            JsonObject def = db.Find("cards", req.BodyString("gamecardDefinitionId"), "id");
            string optionId = req.BodyString("optionId");
            JsonObject option = def != null && def["options"] is JsonArray opts ? opts.OfType<JsonObject>().FirstOrDefault(o => Store.Str(o, "optionId") == optionId) : null;
            if (def == null || option == null)
                return Reply.Text(400, "Unknown card or option");
            if (Store.Bool(m, "completed"))
                return Reply.Text(409, "The match is over");
            if (CardsLeft(m, req["uid"]) <= 0)
                return Reply.Text(409, "No cards left");
            string type = Store.Str(def, "cardType");
            string key = type == "Overall" ? "overall" : "instant";
            int ofType = Store.Int(m["settings"]?["gameCards"], key, int.MaxValue);
            if (db.Rows("played").Count(c => Store.Str(c, "matchid") == req["mid"] && Store.Str(c, "userid") == req["uid"] && (Store.Str(c, "cardType") == "Overall") == (type == "Overall")) >= ofType)
                return Reply.Text(409, "No " + key + " cards left");

            string now = Store.Iso(DateTime.UtcNow);
            string id = db.NewId("card");
            JsonObject played = new JsonObject
            {
                ["id"] = id, ["_id"] = id, ["userid"] = req["uid"], ["matchid"] = req["mid"],
                ["gamecardDefinitionId"] = Store.Str(def, "id"), ["cardType"] = type, ["optionId"] = optionId,
                ["minute"] = Store.Int(req.Body, "minute", Minute(m)), ["segment"] = Store.Int(req.Body, "segment", Store.Int(m, "state")),
                ["startPoints"] = Store.Int(option, "startPoints"), ["endPoints"] = Store.Int(option, "endPoints"),
                ["duration"] = Store.Int(def, "duration"), ["activationLatency"] = Store.Int(def, "activationLatency"),
                ["creationTime"] = now, ["activationTime"] = now, ["status"] = type == "PresetInstant" ? 0 : 1, ["pointsAwarded"] = 0,
                ["isDoublePoints"] = false, ["isDoubleTime"] = false,
            };
            db.Table("played").Add(played);
            return Reply.Json(CardView(played));
        }

        /// <summary>{"specialType":"DoublePoints"|"DoubleTime","userid"}: a special on a running card, while the match's specials last; answers the card.</summary>
        Reply PlaySpecial(Request req)
        {
            JsonObject card = db.Find("played", req["cardId"]);
            if (card == null)
                return Missing("Card");
            string special = req.BodyString("specialType"), uid = req.BodyString("userid");
            if (uid != Store.Str(card, "userid"))
                return Reply.Text(403, "Not your card");
            if (special != "DoublePoints" && special != "DoubleTime")
                return Reply.Text(400, "Unknown special");
            if (Store.Int(card, "status") != 1 || Store.Bool(card, "is" + special))
                return Reply.Text(409, "This card cannot take the special");
            JsonObject m = db.Find("matches", Store.Str(card, "matchid"));
            int allowed = Store.Int(m?["settings"]?["gameCards"], "specials");
            int used = db.Rows("played").Where(c => Store.Str(c, "matchid") == Store.Str(card, "matchid") && Store.Str(c, "userid") == uid)
                .Sum(c => (Store.Bool(c, "isDoublePoints") ? 1 : 0) + (Store.Bool(c, "isDoubleTime") ? 1 : 0));
            if (used >= allowed)
                return Reply.Text(409, "No specials left");

            string now = Store.Iso(DateTime.UtcNow);
            card["is" + special] = true;
            if (special == "DoubleTime")
                card["duration"] = Store.Int(card, "duration") * 2;
            if (!(card["specials"] is JsonObject))
                card["specials"] = new JsonObject();
            card["specials"][special] = new JsonObject
            {
                ["_id"] = db.NewId("special"), ["creationTime"] = now, ["activationTime"] = now, ["activationLatency"] = 0, ["status"] = 1,
            };
            return Reply.Json(CardView(card));
        }

        // ---- TPay (billing stand-in: refuses unless ServerHost.BillingPaid) ----

        /// <summary>The operators where mobile payment is offered.</summary>
        Reply Operators(Request req)
        {
            return Reply.Json(new JsonObject { ["GetMobileOperatorsResult"] = new JsonArray(db.Rows("operators").Select(o => o.DeepClone()).ToArray()) });
        }

        /// <summary>
        /// Direct billing: a transaction starts (its PIN is "sent"), but the PIN is refused and
        /// nothing is charged unless a test set BillingPaid.
        /// </summary>
        Reply DirectBilling(Request req)
        {
            bool paid = ServerHost.BillingPaid;
            switch (req["op"])
            {
                case "InitializeDirectPaymentTransaction":
                    if (string.IsNullOrEmpty(req.BodyString("msisdn")))
                        return Reply.Json(new JsonObject { ["operationStatusCode"] = 51, ["errorMessage"] = "Invalid msisdn" });
                    string tid = db.NewId("tx");
                    db.Table("transactions").Add(new JsonObject { ["transactionId"] = tid, ["msisdn"] = req.BodyString("msisdn"), ["orderInfo"] = req.BodyString("orderInfo"), ["status"] = "Pending" });
                    return Reply.Json(new JsonObject { ["operationStatusCode"] = 10, ["transactionId"] = tid, ["errorMessage"] = null });
                case "ConfirmDirectPaymentTransaction":
                    JsonObject tx = db.Find("transactions", req.BodyString("transactionId"), "transactionId");
                    // The posted PIN is never read: any known transaction is confirmed only while
                    // BillingPaid is set, and otherwise "invalid PIN" comes back whatever was
                    // typed, whereas a real direct payment confirmation checks the PIN sent to the
                    // phone.
                    if (tx == null || !paid)
                        return Reply.Json(new JsonObject { ["operationStatusCode"] = 51, ["errorMessage"] = tx == null ? "Unknown transaction" : "Payment refused: invalid PIN" });
                    tx["status"] = "Charged";
                    // The charged amount and currency are fixed here and not taken from the
                    // transaction's order.
                    return Reply.Json(new JsonObject { ["operationStatusCode"] = 0, ["amountCharged"] = 0.99, ["currencyCode"] = "EUR", ["transactionId"] = Store.Str(tx, "transactionId") });
                case "ResendVerificationPin":
                case "SendFreeMTMessage":
                    // Both operations send nothing in this stub and just report success.
                    return Reply.Json(new JsonObject { ["operationStatusCode"] = 0, ["errorMessage"] = null });
            }
            return Missing("Operation");
        }

        /// <summary>
        /// Subscriptions: a contract request is recorded (its PIN "sent"), the PIN is refused unless
        /// a test set BillingPaid; the contracts listed are the customer's verified ones, each answered as
        /// Expired (status 4, no next payment) unless BillingPaid. A status filter compares the answered status.
        /// </summary>
        Reply Subscriptions(Request req)
        {
            bool paid = ServerHost.BillingPaid;
            string contractId = req.BodyString("subscriptionContractId");
            JsonObject contract = contractId == null ? null : db.Find("contracts", contractId, "subscriptionContractId");
            switch (req["op"])
            {
                case "AddSubscriptionContractRequest":
                    string customer = req.BodyString("customerAccountNumber");
                    if (db.Rows("contracts").Any(c => Store.Str(c, "customerAccountId") == customer && Store.Int(c, "status") == 2))
                        return Reply.Json(new JsonObject { ["operationStatusCode"] = 1, ["errorMessage"] = "Customer has already an active subscription" });
                    // Contract ids are numbers (purgeSubscription takes an int).
                    string id = (30000 + db.Table("contracts").Count + 1).ToString();
                    db.Table("contracts").Add(new JsonObject
                    {
                        ["subscriptionContractId"] = int.Parse(id), ["customerAccountId"] = customer, ["msisdn"] = req.BodyString("msisdn"),
                        ["status"] = 1, ["lastPaymentDate"] = null, ["nextPaymentDate"] = null,
                    });
                    return Reply.Json(new JsonObject { ["operationStatusCode"] = 0, ["subscriptionContractId"] = int.Parse(id), ["errorMessage"] = null });
                case "VerifySubscriptionContract":
                    // As with direct billing, the PIN is not read; a known contract is verified
                    // only while BillingPaid is set.
                    if (contract == null || !paid)
                        return Reply.Json(new JsonObject { ["operationStatusCode"] = 51, ["errorMessage"] = contract == null ? "Unknown contract" : "Subscription refused: invalid PIN" });
                    contract["status"] = 2;
                    contract["lastPaymentDate"] = Store.Iso(DateTime.UtcNow);
                    contract["nextPaymentDate"] = Store.Iso(DateTime.UtcNow.AddDays(7));
                    return Reply.Json(new JsonObject { ["operationStatusCode"] = 0, ["subscriptionContractId"] = contract["subscriptionContractId"].DeepClone(), ["errorMessage"] = null });
                case "GetSubscriptionContracts":
                    string account = req.BodyString("customerAccountId"), status = req.BodyString("status");
                    JsonArray list = new JsonArray();
                    foreach (JsonObject c in db.Rows("contracts").Where(c => Store.Int(c, "status") >= 2
                        && (account == null || Store.Str(c, "customerAccountId") == account)
                        && (contractId == null || Store.Str(c, "subscriptionContractId") == contractId)))
                    {
                        JsonObject answered = (JsonObject)c.DeepClone();
                        if (!paid)
                        {
                            answered["status"] = 4;
                            answered["nextPaymentDate"] = null;
                        }
                        if (status == null || Store.Str(answered, "status") == status)
                            list.Add(answered);
                    }
                    return Reply.Json(list);
                case "CancelSubscriptionContractRequest":
                    if (contract == null)
                        return Reply.Json(new JsonObject { ["operationStatusCode"] = 51, ["errorMessage"] = "Unknown contract" });
                    contract["status"] = 5;
                    contract["nextPaymentDate"] = null;
                    return Reply.Json(new JsonObject { ["operationStatusCode"] = 0, ["errorMessage"] = null });
                case "PurgeSubscriptionContractRequest":
                    if (contract != null)
                        contract["status"] = 6;
                    return Reply.Json(new JsonObject { ["operationStatusCode"] = contract == null ? 51 : 0, ["errorMessage"] = contract == null ? "Unknown contract" : null });
                case "SendSubscriptionContractVerificationSMS":
                    // No SMS is sent; the answer only tells whether the contract is known.
                    return Reply.Json(new JsonObject { ["operationStatusCode"] = contract == null ? 51 : 0, ["errorMessage"] = contract == null ? "Unknown contract" : null });
            }
            return Missing("Operation");
        }

        // ---- social feed ----

        /// <summary>Posts by or mentioning the account asked (q=@name), newest first, as {"status","data":[...]}.</summary>
        Reply SocialSearch(Request req)
        {
            string q;
            req.Query.TryGetValue("q", out q);
            string name = (q ?? "").Trim().TrimStart('@').ToLowerInvariant();
            JsonArray list = new JsonArray();
            foreach (JsonObject p in db.Rows("feed")
                .Where(p => name == "" || (Store.Str(p, "screenName") ?? "").ToLowerInvariant() == name || (Store.Str(p, "text") ?? "").ToLowerInvariant().Contains(name))
                .OrderByDescending(p => Store.Time(p["created"])))
            {
                JsonObject post = new JsonObject
                {
                    ["text"] = Store.Str(p, "text"), ["retweet_count"] = Store.Int(p, "retweets"), ["created_at"] = Store.Str(p, "created"),
                    ["user"] = new JsonObject { ["screen_name"] = Store.Str(p, "screenName"), ["profile_image_url"] = Store.Str(p, "image") },
                };
                if (p["url"] != null)
                    post["entities"] = new JsonObject { ["urls"] = new JsonArray(new JsonObject { ["expanded_url"] = Store.Str(p, "url") }) };
                list.Add(post);
            }
            return Reply.Json(new JsonObject { ["status"] = "success", ["data"] = list });
        }
    }
}
