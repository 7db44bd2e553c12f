/*
 * Lists the sensors through an ItemsViewModel that the page creates and starts loading in its
 * constructor. Connect and Disconnect clicks are passed on to that view model. Selecting a sensor
 * pushes its detail page and then clears the selection.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Dormeto.Models;
using Dormeto.ViewModels;

namespace Dormeto.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsPage : ContentPage
    {
        readonly ItemsViewModel viewModel;

        public ItemsPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new ItemsViewModel();
            // Loading starts here, before any Connect, so the list already has sensor entries when
            // the page first shows.
            viewModel.LoadItemsCommand.Execute(null);
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing the selection raises this again with null, which is skipped.
            var item = args.SelectedItem as Item;
            if (item == null)
                return;

            // The push is awaited before the selection is cleared, so the null event that the
            // clearing raises comes after navigation and is skipped by the check above.
            await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel(item)));
            ((ListView)sender).SelectedItem = null;
        }

        private void Connect_Clicked(object sender, EventArgs e)
        {
            viewModel.Connect();
        }

        private void Disconnect_Clicked(object sender, EventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// Stops the view model's polling.
        /// </summary>
        public void Disconnect()
        {
            viewModel.Disconnect();
        }
    }
}
