// Test fixture: the server stand-in on a free loopback port, fresh settings, and the app on the phone stand-in.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Host;
using KdsServer;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Prepare_v2.Helpers;
using Prepare_v2.ViewModels;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prepare_v2.Tests
{
    /// <summary>
    /// Each test builds one run in a using block and disposes it at the end, so every test gets its
    /// own port, server, preferences file and phone session. Test parallelization is turned off for
    /// the assembly, so only one run uses the static Preferences and Connectivity at a time.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        /// <summary>
        /// One static client serves every run, because the runs differ only in the Url they pass to
        /// it.
        /// </summary>
        static readonly HttpClient http = new HttpClient();
        public readonly Phone Phone = new Phone();
        public readonly string Url;
        WebApplication server;

        /// <summary>
        /// The defaults start post 6 with a 60-second refresh, and the constructor waits until
        /// cards are loaded; tests that expect a failed start pass loaded: false.
        /// </summary>
        public AppRun(string code = "6", string refresh = "60", string deliveryDone = "False", bool serve = true,
            int showItems = 0, string size = "1024 600", bool loaded = true)
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped straight
            // away so that the server and the app settings can reuse that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/";
            if (serve)
            {
                server = Server.Build(new[] { "--urls", Url, "--Logging:LogLevel:Default=Warning" });
                server.StartAsync().Wait();
            }
            // A new temporary file per run keeps settings from leaking between tests. The setter
            // also clears the cached values before the settings below are written.
            Preferences.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            (Settings.ServerAddress, Settings.ServerPort, Settings.KdsCode) = ("127.0.0.1", port.ToString(), code);
            (Settings.RefreshSeconds, Settings.DeliveryDone, Settings.DarkMode, Settings.ShowItems) = (refresh, deliveryDone, "False", showItems);
            Phone.Start();
            Phone.Send("size " + size);
            if (loaded)
            {
                // The second condition is needed because "== Tickets: 0 ==" also contains "==
                // Tickets: ". Without it the wait would end on an empty screen.
                Wait(s => s.Contains("== Tickets: ") && !s.Contains("== Tickets: 0 =="));
            }
        }

        public MainViewModel Vm => (MainViewModel)Phone.Page.BindingContext;

        public string Screen => Phone.Screen();

        /// <summary>
        /// On timeout the failed assertion prints the current screen as its message.
        /// </summary>
        public void Wait(Func<string, bool> condition) => Assert.True(Phone.WaitFor(condition), Screen);

        public void Wait(string text) => Wait(s => s.Contains(text));

        /// <summary>Sends a command; `tap`, `type` name the numbered line at or above the first (or last) line with the text.</summary>
        public void Do(string command, string text = null, string arg = "", bool last = false)
        {
            if (text != null)
            {
                var lines = Screen.Split('\n');
                var i = last ? Array.FindLastIndex(lines, l => l.Contains(text)) : Array.FindIndex(lines, l => l.Contains(text));
                Assert.True(i >= 0, text + " not on\n" + string.Join("\n", lines));
                // The loop walks up from the matched line to the nearest line whose trimmed text
                // starts with a digit.
                while (!char.IsDigit(lines[i].TrimStart().FirstOrDefault()))
                {
                    i--;
                }
                // For example, a numbered line "  12) entry "6"" with arg "7" turns "type" into
                // "type 12 7".
                command += " " + lines[i].TrimStart().Split(')')[0] + " " + arg;
            }
            // Send must return null; any reply fails the test.
            Assert.Null(Phone.Send(command));
        }

        /// <summary>The item as post `code` lists it now, or null when that post no longer lists its ticket.</summary>
        public JToken Item(int code, int id) => JArray.Parse(http.GetStringAsync($"{Url}api/posts/{code}/tickets").Result)
            .SelectToken($"$..OrderTicketItems[?(@.Ticket_item_id=={id})]");

        public void PostTicket(string json) =>
            http.PostAsync(Url + "api/tickets", new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();

        /// <summary>
        /// After this call the app's requests to Url get no answer, which is how tests reach the
        /// no-connection path.
        /// </summary>
        public void StopServer()
        {
            server?.StopAsync().Wait();
            server = null;
        }

        /// <summary>
        /// Teardown stops the refresh timer, switches the network back on through Forms.Invoke and
        /// deletes the run's preferences file. This matters because Connectivity is static and the
        /// next run would otherwise start offline.
        /// </summary>
        public void Dispose()
        {
            (Phone.Page?.BindingContext as MainViewModel)?.refreshTimer.Stop();
            Forms.Invoke(() =>
            {
                Connectivity.SetNetwork(true);
                return 0;
            });
            StopServer();
            File.Delete(Preferences.FilePath);
        }
    }
}
