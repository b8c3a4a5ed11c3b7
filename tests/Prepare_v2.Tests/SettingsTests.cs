// Settings dialog, connection banner, orientation and the start's error paths.
using System.Linq;
using Host;
using Prepare_v2.Helpers;
using Prepare_v2.Views;
using Xamarin.Forms;
using Xunit;

namespace Prepare_v2.Tests
{
    /// <summary>
    /// Tap 1 opens the settings dialog, which is gone again once Save succeeds.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SaveReloadsAnotherPost()
        {
            using var run = new AppRun();
            run.Do("tap 1");
            run.Wait("[Save]");
            run.Do("type", "entry \"6\"", "7");
            run.Do("tap", "[Save]");
            run.Wait("== Tickets: 3 ==");
            Assert.DoesNotContain("[Save]", run.Screen);
            // Only the code was typed, yet KdsType becomes "2" after post 7 loads.
            Assert.Equal(("7", "2"), (Settings.KdsCode, Settings.KdsType));
            Assert.Contains("\"2 x Cola\"", run.Screen);
        }

        [Fact]
        public void BannerFollowsTheNetwork()
        {
            using var run = new AppRun();
            const string banner = "\"Αποσυνδεθήκατε από το Internet\"";
            // "net off" switches the Connectivity stub off and fires its event. The banner appears
            // with a red label, and "net on" removes it.
            run.Do("net off");
            run.Wait(banner);
            Assert.Equal(Color.Red, Forms.Invoke(() => run.Phone.Page.FindByName<Label>("LabelConnection").BackgroundColor));
            run.Do("net on");
            run.Wait(s => !s.Contains(banner));
        }

        [Fact]
        public void OrientationPicksTheTemplate()
        {
            using var run = new AppRun();
            bool Shows<T>() => Forms.Invoke(() => run.Phone.Page.LogicalChildren.OfType<T>().Any());
            // Portrait size 600 by 800 gives TemplateOrientation 1 with VerticalTapPage; landscape
            // gives 2 with HorizontalTapPage. The same cards show in both.
            run.Do("size 600 800");
            run.Wait(_ => run.Vm.TemplateOrientation == 1 && Shows<VerticalTapPage>());
            Assert.Contains("\"2 x Burger\"", run.Screen);
            run.Do("size 800 600");
            run.Wait(_ => run.Vm.TemplateOrientation == 2 && Shows<HorizontalTapPage>());
            Assert.Contains("\"2 x Burger\"", run.Screen);
        }

        [Theory]
        [InlineData(false, "6", "No connection to the server. Check the server IP and port.")]
        [InlineData(true, "99", "There is no post with KDS code 99.")]
        public void StartFailureAlertsThenOpensSettings(bool serve, string code, string message)
        {
            // serve: false leaves no server, while code 99 meets a server without that post. Both
            // runs skip the ticket wait, raise an alert, open settings after "ok" and show no
            // cards.
            using var run = new AppRun(code, serve: serve, loaded: false);
            run.Wait("ALERT Prepare: " + message);
            run.Do("ok");
            run.Wait("[Save]");
            Assert.Contains("== Tickets: 0 ==", run.Screen);
        }

        [Theory]
        [InlineData(0, "")]
        [InlineData(2, "80a")]
        [InlineData(3, "x")]
        public void SaveRefusesAMistake(int entry, string text)
        {
            using var run = new AppRun();
            run.Do("tap 1");
            run.Wait("[Save]");
            // The entry lines are taken in screen order. Entries 0, 2 and 3 receive an empty
            // string, "80a" and "x".
            var entries = run.Screen.Split('\n').Where(l => l.Contains(") entry ")).ToList();
            run.Do("type", entries[entry], text);
            run.Do("tap", "[Save]");
            // Each bad entry gives the same alert. The dialog stays open, and the stored code and
            // refresh stay at 6 and 60.
            run.Wait("ALERT Prepare: Enter a KDS code");
            run.Do("ok");
            Assert.Contains("[Save]", run.Screen);
            Assert.Equal(("6", "60"), (Settings.KdsCode, Settings.RefreshSeconds));
        }
    }
}
