using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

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
            viewModel.LoadItemsCommand.Execute(null);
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
