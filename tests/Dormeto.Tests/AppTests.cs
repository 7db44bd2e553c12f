using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        protected readonly string propertiesFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        public AppTests()
        {
            Environment.SetEnvironmentVariable("DORMETO_PROPERTIES", propertiesFile);
        }

        protected static Page Detail(App app) => ((NavigationPage)((MasterDetailPage)app.MainPage).Detail).CurrentPage;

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
            ((IMenuItemController)page.ToolbarItems.Single(i => i.Text == "Save")).Activate();
            return shown;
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
    }
}
