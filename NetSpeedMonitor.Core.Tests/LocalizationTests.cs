/*
 * Exercises the process-wide Loc singleton and the Strings table. Switching language must change
 * the returned texts, the text direction and the raised change notifications. Unknown keys and
 * missing translations must fall back to readable text.
 */
using System.ComponentModel;
using NetSpeedMonitor.Core.Localization;
using Xunit;

namespace NetSpeedMonitor.Core.Tests;

public class LocalizationTests
{
    [Fact]
    public void SwitchingLanguage_ChangesTexts_Direction_AndNotifiesBindings()
    {
        var loc = Loc.Instance;
        var raised = new List<string?>();
        PropertyChangedEventHandler handler = (_, e) => raised.Add(e.PropertyName);
        loc.PropertyChanged += handler;
        try
        {
            // Start from English and clear the log, so only notifications from the switch to
            // Arabic are counted, whatever state earlier tests left.
            loc.SetLanguage("en");
            raised.Clear();

            loc.SetLanguage("ar");
            Assert.True(loc.IsRtl);
            Assert.Equal("خروج", loc["menu.exit"]);
            // "Item[]" is the property name that indexer bindings listen for, so raising it
            // refreshes every bound text at once.
            Assert.Contains("Item[]", raised);

            loc.SetLanguage("fr");
            Assert.False(loc.IsRtl);
            Assert.Equal(("fr", "Quitter"), (loc.Language, loc["menu.exit"]));
            Assert.Equal("Version 1.2.3", loc.Format("about.version", "1.2.3"));

            raised.Clear();
            // Setting the language that is already active must raise no notifications at all.
            loc.SetLanguage("fr");
            Assert.Empty(raised);
        }
        finally
        {
            // Unhook and restore English, because Loc outlives this test.
            loc.PropertyChanged -= handler;
            loc.SetLanguage("en");
        }
    }

    [Fact]
    public void UnknownKeysAndMissingTranslations_FallBack()
    {
        Assert.Equal("no.such.key", Loc.Instance["no.such.key"]);
        Assert.Equal("Exit", Strings.Get("menu.exit", 3));
        // Every key must have a non-empty text at index 0.
        Assert.All(Strings.Keys, key => Assert.False(string.IsNullOrEmpty(Strings.Get(key, 0))));
    }
}
