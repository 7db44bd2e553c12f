/*
 * Fills the side menu's list with two entries, each pairing a title with the page type that gets
 * opened.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Dormeto.Models;

namespace Dormeto.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        public MenuPage()
        {
            // Runs first because it creates the ListView named in the XAML, which the entries
            // below are given to.
            InitializeComponent();

            // App opens the page of the entry that is selected here.
            ListView.ItemsSource = new[]
            {
                new MasterPageItem { Title = "Sensors", TargetType = typeof(ItemsPage) },
                new MasterPageItem { Title = "Settings", TargetType = typeof(SettingsPage) }
            };
        }
    }
}
