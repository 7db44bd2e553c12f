/*
 * Builds the app's root master-detail shell and picks its first detail page by whether a saved
 * "IpAddress" property is non-empty. SetMainPage creates the pages once and wires menu selection
 * and an "UpdateSettings" message, and both later replace the detail page while reusing the same
 * items page.
 */
using System;
using Dormeto.Models;
using Dormeto.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.Azure.Mobile;
using Microsoft.Azure.Mobile.Analytics;
using Microsoft.Azure.Mobile.Crashes;


namespace Dormeto
{
    public partial class App : Application
    {
        MasterDetailPage masterPage;
        MenuPage menuPage;
        ItemsPage itemsPage;

        public App()
        {
            MobileCenter.Start("android={android-app-secret};ios={ios-app-secret}",
                   typeof(Analytics), typeof(Crashes));

            InitializeComponent();
            SetMainPage();
        }

        public void SetMainPage()
        {
            masterPage = new MasterDetailPage();
            menuPage = new MenuPage();
            itemsPage = new ItemsPage();
            menuPage.ListView.ItemSelected += OnItemSelected;
            Analytics.TrackEvent("Application Started");

            masterPage.Master = new NavigationPage(menuPage) { Title = "Menu" };

            var ipAddress = string.Empty;
            if (Current.Properties.ContainsKey("IpAddress"))
            {
                ipAddress = Current.Properties["IpAddress"] as string;
            }

            // A missing key leaves the empty default, so the settings page is shown first.
            if (ipAddress != string.Empty)
            {
                masterPage.Detail = new NavigationPage(itemsPage);
            }
            else
            {
                masterPage.Detail = new NavigationPage(new SettingsPage());
            }

            Current.MainPage = masterPage;

            MessagingCenter.Subscribe<SettingsPage, Setting>(this, "UpdateSettings", (obj, settings) =>
            {
                // The message may arrive off the UI thread, so the page swap is marshalled to the
                // main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    masterPage.Detail = new NavigationPage(itemsPage);
                });

            }, null);
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;
            if (item != null)
            {
                itemsPage.Disconnect();
                // A new page of the item's TargetType is built on each selection.
                masterPage.Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));
                // Clearing the selection lets the same menu item fire again.
                menuPage.ListView.SelectedItem = null;
                masterPage.IsPresented = false;
            }
        }
    }
}
