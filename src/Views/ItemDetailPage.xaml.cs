/*
 * Shows one sensor's detail page, bound to whatever view model the caller passes in.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Dormeto.ViewModels;

namespace Dormeto.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailPage : ContentPage
    {
        public ItemDetailPage(ItemDetailViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }
    }
}
