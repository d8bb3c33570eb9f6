/*
 * Checks three data rules the screens use: the English ending for a prize place, reading a match
 * statistic by set name and stat name, and ordering news newest first. The first two call the
 * model code directly. The news test signs in, hands a canned HTTP answer straight to the news
 * callback, and reads the rows it builds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>Rules the screens rest on: place endings, match stats by name, news order.</summary>
public class DataTests : StartedGameTest
{
    /// <summary>
    /// The cases expect 11, 12, 13, 111 and 112 to take "th" even though their last digit is 1, 2
    /// or 3, while 21, 22, 23 and 101 keep st, nd and rd.
    /// </summary>
    [Theory]
    [InlineData(1, "st"), InlineData(2, "nd"), InlineData(3, "rd"), InlineData(4, "th"), InlineData(11, "th"),
     InlineData(12, "th"), InlineData(13, "th"), InlineData(21, "st"), InlineData(22, "nd"), InlineData(23, "rd"),
     InlineData(101, "st"), InlineData(111, "th"), InlineData(112, "th")]
    public void PrizePlacesGetTheirEnglishEnding(int place, string ending)
    {
        Assert.Equal(ending, Pool.Prize.returnEnding(place));
    }

    [Fact]
    public void AStatIsReadFromItsSetOrIsMinusOne()
    {
        var match = JsonMapper.ToObject<LiveMatch>(
            "{\"matchData\":{\"stats\":[{\"name\":\"home_team\",\"possession\":55,\"Corner\":3},{\"name\":\"away_team\",\"Corner\":1}]}}").matchData;

        Assert.Equal(55, match.GetStatByName("home_team", "possession"));
        // The away set has no possession and there is no "match" set at all, and both cases are
        // expected to give -1.
        Assert.Equal(-1, match.GetStatByName("away_team", "possession"));
        Assert.Equal(-1, match.GetStatByName("match", "Corner"));
    }

    [Fact]
    public void NewsAnswersAreShownNewestFirstWhateverTheirOrder()
    {
        StartSignedIn();
        string answer = "[{\"_id\":\"old\",\"publishDate\":\"2026-01-01T10:00:00Z\",\"publication\":{\"title\":{\"en\":\"Old\"}}}," +
                        "{\"_id\":\"new\",\"publishDate\":\"2026-03-01T10:00:00Z\",\"publication\":{\"title\":{\"en\":\"New <b>one</b>\"}}}]";

        Get<NewsController>("Main/NewsController").GetNewsCallback(null, new HTTPResponse(200, "OK", Encoding.UTF8.GetBytes(answer)));

        var rows = Find("Main/NewsController/panel/ScrollView/Grid").GetComponentsInChildren<NewsItemCtrl>();
        Assert.Equal(new[] { "new", "old" }, rows.Select(r => r.name));
        // The expected title has the markup tags taken out, which leaves two spaces between the
        // words.
        Assert.Equal("New  one", rows[0].title.text);
    }
}
