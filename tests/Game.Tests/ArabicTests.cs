using System.Collections.Generic;
using System.Reflection;
using ArabicSupport;
using I2.Loc;
using Xunit;

/// <summary>Job 32: Arabic text joined and put right to left, through ArabicFixer and I2's RTL fix.</summary>
public class ArabicTests : GameTest
{
    [Fact]
    public void MixedLineIsJoinedReversedAndKeepsLatinAndNumbersReadable()
    {
        // "مرحبا" joined: meem initial, reh final, hah initial, beh medial, alef final.
        Assert.Equal("Hello ٢٠٢٤ \uFE8E\uFE92\uFEA3\uFEAE\uFEE3", ArabicFixer.Fix("مرحبا Hello 2024"));
    }

    [Fact]
    public void DiacriticsAndDigitsFollowTheCall()
    {
        // Seen with its fatha, lam-alef as one final ligature, meem alone.
        Assert.Equal("10 \uFEE1\uFEFC\uFEB3\u064E", ArabicFixer.Fix("سَلام 10", true, false));
        Assert.Equal("١٠ \uFEE1\uFEFC\uFEB3", ArabicFixer.Fix("سَلام 10", false, true));
    }

    [Fact]
    public void EachLineIsFixedOnItsOwnInOrder()
    {
        // The score keeps its order; "Hi 5" has no Arabic and stays as it is.
        Assert.Equal("3-1 \uFEE1\uFEFC\uFEB3\nHi 5", ArabicFixer.Fix("سلام 3-1\nHi 5", false, false));
    }

    [Fact]
    public void SubstitutionNamesFollowTheArabicLanguage()
    {
        var row = Make<eventMatchCtrl>("EventRow");
        var ev = new GameEvent
        {
            time = 67,
            players = new List<GameEvent.EventPlayer>
            {
                new GameEvent.EventPlayer { name = new Dictionary<string, string> { { "en", "Salah" }, { "ar", "صلاح" } } },
                new GameEvent.EventPlayer { name = new Dictionary<string, string> { { "en", "Mane" } } },
            }
        };
        MethodInfo setSubData = typeof(eventMatchCtrl).GetMethod("setSubData", BindingFlags.Instance | BindingFlags.NonPublic);

        setSubData.Invoke(row, new object[] { ev });
        Assert.Equal("Salah", row.playerInLabel.text);

        LocalizationManager.CurrentLanguageCode = "ar";
        setSubData.Invoke(row, new object[] { ev });
        Assert.Equal("\uFEA1\uFEFC\uFEBB", row.playerInLabel.text);
        Assert.Equal("Mane", row.playerOutLabel.text);
        Assert.Equal("67'", row.timeLabel.text);
        Assert.True(row.SubGameobject.activeSelf);
    }
}
