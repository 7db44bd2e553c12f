using System;
using System.Collections.Generic;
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
        readonly string propertiesFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        public AppTests()
        {
            Environment.SetEnvironmentVariable("DORMETO_PROPERTIES", propertiesFile);
        }

        static Page Detail(App app) => ((NavigationPage)((MasterDetailPage)app.MainPage).Detail).CurrentPage;

        static IList<View> Views(Page page) => ((StackLayout)((ContentPage)page).Content).Children;

        /// <summary>
        /// Types the address and port into the page and saves them; returns what the entries showed before.
        /// </summary>
        static string[] Save(SettingsPage page, string ipAddress, string port)
        {
            var entries = Views(page).OfType<Entry>().ToList();
            var shown = entries.Select(e => e.Text).ToArray();
            entries[0].Text = ipAddress;
            entries[1].Text = port;
            Activate(page, "Save");
            return shown;
        }

        static void Activate(Page page, string text) =>
            ((IMenuItemController)page.ToolbarItems.Single(i => i.Text == text)).Activate();

        /// <summary>
        /// Starts the app with 127.0.0.1 and the listener's port saved, and returns the items page it shows.
        /// </summary>
        Page StartItemsPage(TcpListener listener)
        {
            listener.Start();
            File.WriteAllText(propertiesFile, $"{{\"IpAddress\":\"127.0.0.1\",\"Port\":\"{((IPEndPoint)listener.LocalEndpoint).Port}\"}}");
            var app = Host.Start();
            return Host.Invoke(() => Detail(app));
        }

        static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(5);
            while (!Host.Invoke(condition))
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void StartOpensSettingsUntilAnAddressIsSaved()
        {
            var app = Host.Start();
            Assert.IsType<SettingsPage>(Host.Invoke(() => Detail(app)));

            File.WriteAllText(propertiesFile, "{\"IpAddress\":\"127.0.0.1\"}");
            app = Host.Start();
            Assert.IsType<ItemsPage>(Host.Invoke(() => Detail(app)));
        }

        [Fact]
        public void SaveStoresTheSettingsAndOpensTheSensors()
        {
            var app = Host.Start();
            Assert.Equal(new[] { "", "8085" }, Host.Invoke(() => Save((SettingsPage)Detail(app), "127.0.0.2", "9000")));
            Assert.Equal("127.0.0.2", app.Properties["IpAddress"]);
            Assert.Equal("9000", app.Properties["Port"]);
            Assert.Contains("\"IpAddress\":\"127.0.0.2\",\"Port\":\"9000\"", File.ReadAllText(propertiesFile));
            Assert.IsType<ItemsPage>(Host.Invoke(() => Detail(app)));

            Host.Start();
            Assert.Equal(new[] { "127.0.0.2", "9000" }, Host.Invoke(() => Save(new SettingsPage(), "", "9000")));
            app = Host.Start();
            Assert.IsType<SettingsPage>(Host.Invoke(() => Detail(app)));
        }

        [Fact]
        public void InstructionsButtonOpensTheSetupPage()
        {
            var app = Host.Start();
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Host.Invoke(() => Views(Detail(app)).OfType<IButtonController>().Single()).SendClicked();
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
            File.WriteAllText(propertiesFile, "{\"IpAddress\":\"127.0.0.1\"}");
            var app = Host.Start();
            Host.Invoke(() =>
            {
                var master = (MasterDetailPage)app.MainPage;
                var viewModel = (ItemsViewModel)Detail(app).BindingContext;
                viewModel.KeepRunning = true;
                master.IsPresented = true;
                var list = ((MenuPage)((NavigationPage)master.Master).CurrentPage).ListView;

                list.SelectedItem = list.ItemsSource.Cast<MasterPageItem>().Single(i => i.Title == "Settings");

                Assert.IsType<SettingsPage>(Detail(app));
                Assert.False(viewModel.KeepRunning);
                Assert.Null(list.SelectedItem);
                Assert.False(master.IsPresented);
                return list;
            });
        }

        [Fact]
        public void ConnectShowsTheServersReadings()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            var page = StartItemsPage(listener);
            var body = Encoding.UTF8.GetBytes("[{\"Text\":\"CPU Temp\",\"Description\":\"45.5 °C\"},{\"Text\":\"GPU Load\",\"Description\":\"12 %\"}]");
            Task.Run(async () =>
            {
                while (true)
                {
                    using var client = await listener.AcceptTcpClientAsync();
                    var stream = client.GetStream();
                    await stream.ReadAsync(new byte[4096]);
                    await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
                    await stream.WriteAsync(body);
                }
            });
            var items = ((ListView)((ContentPage)page).Content).ItemsSource.Cast<Item>().ToList();
            try
            {
                Host.Invoke(() => Activate(page, "Connect"));
                WaitFor(() => items.Single(i => i.Text == "GPU Load").Description == "12 %");
                Host.Invoke(() =>
                {
                    Assert.Equal("45.5 °C", items.Single(i => i.Text == "CPU Temp").Description);
                    Assert.All(items, i => Assert.Equal(i.Text == "CPU Temp" || i.Text == "GPU Load", i.Points.Any()));
                    Assert.Equal(4, items.Count(i => i.Description == ""));
                });
            }
            finally
            {
                Host.Invoke(() => Activate(page, "Disconnect"));
                listener.Stop();
            }
        }

        [Fact]
        public void UnansweredRequestsClearTheReadings()
        {
            // The listener never takes the connection, so each request waits without an answer.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            var page = StartItemsPage(listener);
            var items = ((ItemsViewModel)page.BindingContext).Items;
            Host.Invoke(() =>
            {
                foreach (var item in items)
                    item.Description = "50 %";
                Activate(page, "Connect");
            });

            WaitFor(() => items.All(i => i.Description == ""));
            Host.Invoke(() => Assert.All(items, i => Assert.Single(i.Points)));
            Host.Invoke(() => Activate(page, "Disconnect"));
            WaitFor(() => items.All(i => !i.Points.Any()));
            listener.Stop();
        }

        [Fact]
        public void SelectingASensorOpensItsDetail()
        {
            File.WriteAllText(propertiesFile, "{\"IpAddress\":\"127.0.0.1\"}");
            var app = Host.Start();
            Host.Invoke(() =>
            {
                var list = (ListView)((ContentPage)Detail(app)).Content;
                list.SelectedItem = list.ItemsSource.Cast<Item>().Single(i => i.Text == "CPU Load");

                var detail = Assert.IsType<ItemDetailPage>(Detail(app));
                Assert.Equal("CPU Load", detail.Title);
                Assert.Null(list.SelectedItem);
            });
        }
    }
}
