/*
 * Tests drive the app through Host, so it runs without a phone. Each test points
 * DORMETO_PROPERTIES at its own temp file, writes the saved properties there, starts an App on
 * Host's main thread and inspects the detail page of its MasterDetailPage. Every access to pages
 * or items goes through Host.Invoke, so it runs on that thread. WaitFor polls a condition there
 * until it holds or five seconds pass. Sensor tests use a TcpListener on a free loopback port as
 * the server, which either answers with hand-written HTTP or never answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using Dormeto.Models;
using Dormeto.Platform;
using Dormeto.ViewModels;
using Dormeto.Views;

// App and Device are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dormeto.Tests
{
    public class AppTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own file name and never
        /// reads another test's properties.
        /// </summary>
        readonly string propertiesFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        public AppTests()
        {
            // PropertiesFile reads this variable on every access, so the App started later in the
            // test uses this file.
            Environment.SetEnvironmentVariable("DORMETO_PROPERTIES", propertiesFile);
        }

        /// <summary>
        /// Starts the app with these saved properties and returns the page it shows.
        /// </summary>
        Page Start(string properties, out App app)
        {
            // Written before the app is created, so the Properties it reads come from this text.
            File.WriteAllText(propertiesFile, properties);
            // The extra local is needed because a lambda can't capture an out parameter.
            var started = app = Host.Start();
            return Host.Invoke(() => Detail(started));
        }

        static Page Detail(App app) => ((NavigationPage)((MasterDetailPage)app.MainPage).Detail).CurrentPage;

        /// <summary>
        /// Casting through object lets the caller ask for any view type, such as ListView or
        /// StackLayout; the cast fails at run time if the content is something else.
        /// </summary>
        static T Content<T>(Page page) => (T)(object)((ContentPage)page).Content;

        /// <summary>
        /// Activate fires the toolbar item as a tap would; Single throws unless exactly one item
        /// has this text.
        /// </summary>
        static void Activate(Page page, string text) =>
            ((IMenuItemController)page.ToolbarItems.Single(i => i.Text == text)).Activate();

        /// <summary>
        /// Types the address and port into the page and saves them; returns what the entries showed before.
        /// </summary>
        static string[] Save(Page page, string ipAddress, string port)
        {
            // Takes the first Entry as the address and the second as the port, in layout order.
            var entries = Content<StackLayout>(page).Children.OfType<Entry>().ToList();
            var shown = entries.Select(e => e.Text).ToArray();
            entries[0].Text = ipAddress;
            entries[1].Text = port;
            Activate(page, "Save");
            return shown;
        }

        /// <summary>
        /// Starts the items page with 127.0.0.1 and the listener's port saved.
        /// </summary>
        Page StartItemsPage(TcpListener listener)
        {
            listener.Start();
            // Doubled braces are literal braces in the interpolated JSON; the port is read back
            // from the listener after Start.
            return Start($"{{\"IpAddress\":\"127.0.0.1\",\"Port\":\"{((IPEndPoint)listener.LocalEndpoint).Port}\"}}", out _);
        }

        static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(5);
            // The condition runs on the main thread because it reads objects that the app changes
            // there.
            while (!Host.Invoke(condition))
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void StartOpensSettingsUntilAnAddressIsSaved()
        {
            // An empty object means no address is saved, so the app opens Settings; an address
            // with no Port is already enough to open the sensors.
            Assert.IsType<SettingsPage>(Start("{}", out _));
            Assert.IsType<ItemsPage>(Start("{\"IpAddress\":\"127.0.0.1\"}", out _));
        }

        [Fact]
        public void SaveStoresTheSettingsAndOpensTheSensors()
        {
            var page = Start("{}", out var app);
            // Before saving, the entries show an empty address and the port 8085, which is what
            // shows when nothing is saved.
            Assert.Equal(new[] { "", "8085" }, Host.Invoke(() => Save(page, "127.0.0.2", "9000")));
            Assert.Equal("127.0.0.2", app.Properties["IpAddress"]);
            Assert.Equal("9000", app.Properties["Port"]);
            Assert.Contains("\"IpAddress\":\"127.0.0.2\",\"Port\":\"9000\"", File.ReadAllText(propertiesFile));
            Assert.IsType<ItemsPage>(Host.Invoke(() => Detail(app)));

            // This second app reads the file written above, so a SettingsPage created after it
            // shows the saved values.
            Host.Start();
            Assert.Equal(new[] { "127.0.0.2", "9000" }, Host.Invoke(() => Save(new SettingsPage(), "", "9000")));
            // Saving an empty address is also kept, so the next start opens Settings again.
            app = Host.Start();
            Assert.IsType<SettingsPage>(Host.Invoke(() => Detail(app)));
        }

        [Fact]
        public void InstructionsButtonOpensTheSetupPage()
        {
            var page = Start("{}", out _);
            var output = new StringWriter();
            var console = Console.Out;
            // Host writes opened URIs to standard output, so the output is captured to see which
            // address the button opens; the finally restores the console even if the click throws.
            Console.SetOut(output);
            try
            {
                // SendClicked acts as a tap on the page's only button.
                Host.Invoke(() => Content<StackLayout>(page).Children.OfType<IButtonController>().Single().SendClicked());
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Open http://setup-instructions.example", output.ToString());
        }

        [Fact]
        public void MenuOpensSettingsAndDisconnectsTheSensors()
        {
            var page = Start("{\"IpAddress\":\"127.0.0.1\"}", out var app);
            Host.Invoke(() =>
            {
                var master = (MasterDetailPage)app.MainPage;
                var viewModel = (ItemsViewModel)page.BindingContext;
                // Set to true first, so the assert below shows that selecting Settings turned it
                // off.
                viewModel.KeepRunning = true;
                master.IsPresented = true;
                var list = ((MenuPage)((NavigationPage)master.Master).CurrentPage).ListView;

                // The checks below run straight after this assignment with no wait, so the app
                // handles the selection within this call.
                list.SelectedItem = list.ItemsSource.Cast<MasterPageItem>().Single(i => i.Title == "Settings");

                Assert.IsType<SettingsPage>(Detail(app));
                Assert.False(viewModel.KeepRunning);
                Assert.Null(list.SelectedItem);
                Assert.False(master.IsPresented);
            });
        }

        [Fact]
        public void ConnectShowsTheServersReadings()
        {
            // Port 0 makes the OS pick a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            var page = StartItemsPage(listener);
            var body = "[{\"Text\":\"CPU Temp\",\"Description\":\"45.5 C\"},{\"Text\":\"GPU Load\",\"Description\":\"12 %\"}]";
            // A bare-bones server: it reads one chunk of each request without parsing it, then
            // answers every connection with the same body and closes it.
            Task.Run(async () =>
            {
                while (true)
                {
                    using var client = await listener.AcceptTcpClientAsync();
                    var stream = client.GetStream();
                    await stream.ReadAsync(new byte[4096]);
                    // Content-Length counts chars, which equals the byte count only because the
                    // body is ASCII.
                    await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
                }
            });
            // The test keeps these Item objects, so it passes only if the readings are written
            // into them rather than into new items.
            var items = Content<ListView>(page).ItemsSource.Cast<Item>().ToList();
            try
            {
                Host.Invoke(() => Activate(page, "Connect"));
                WaitFor(() => items.Single(i => i.Text == "GPU Load").Description == "12 %");
                Host.Invoke(() =>
                {
                    Assert.Equal("45.5 C", items.Single(i => i.Text == "CPU Temp").Description);
                    // Only the two sensors named in the answer gain a point, because Description
                    // adds a point only for a value that starts with a number; the rest are left
                    // with empty descriptions.
                    Assert.All(items, i => Assert.Equal(i.Text == "CPU Temp" || i.Text == "GPU Load", i.Points.Any()));
                    Assert.Equal(4, items.Count(i => i.Description == ""));
                });
            }
            finally
            {
                // Runs in finally so that polling stops even when an assert fails, before another
                // test starts a new app.
                Host.Invoke(() => Activate(page, "Disconnect"));
                listener.Stop();
            }
        }

        [Fact]
        public void UnansweredOrRefusedRequestsClearTheReadings()
        {
            // The listener never takes the connection, so each request waits without an answer.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            var page = StartItemsPage(listener);
            var items = ((ItemsViewModel)page.BindingContext).Items;
            void Connect() => Host.Invoke(() =>
            {
                // Giving every item a numeric description before Connect puts exactly one point
                // into each history, so the checks below can tell when the histories are cleared.
                foreach (var item in items)
                    item.Description = "50 %";
                Activate(page, "Connect");
            });

            Connect();
            // A request that is never answered still ends with every description emptied within
            // WaitFor's five seconds.
            WaitFor(() => items.All(i => i.Description == ""));
            // Still exactly one point each: the empty descriptions added none, since they don't
            // start with a number.
            Host.Invoke(() => Assert.All(items, i => Assert.Single(i.Points)));
            Host.Invoke(() => Activate(page, "Disconnect"));
            // Disconnect also empties every item's history.
            WaitFor(() => items.All(i => !i.Points.Any()));
            listener.Stop();

            // Once the listener has stopped, each request is refused at once.
            Connect();
            // A refused request leaves the same cleared state as an unanswered one.
            WaitFor(() => items.All(i => i.Description == ""));
            Host.Invoke(() => Activate(page, "Disconnect"));
        }

        [Fact]
        public void SelectingASensorOpensItsDetail()
        {
            // No Connect is needed, because the sensor entries are listed from the moment the app
            // starts.
            var page = Start("{\"IpAddress\":\"127.0.0.1\"}", out var app);
            Host.Invoke(() =>
            {
                var list = Content<ListView>(page);
                list.SelectedItem = list.ItemsSource.Cast<Item>().Single(i => i.Text == "CPU Load");

                // The detail page takes the selected sensor's name as its title.
                Assert.Equal("CPU Load", Assert.IsType<ItemDetailPage>(Detail(app)).Title);
                // ItemsPage clears the selection after the push, so the same sensor can be
                // selected again.
                Assert.Null(list.SelectedItem);
            });
        }
    }
}
