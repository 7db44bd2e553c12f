namespace Dormeto.ViewModels
{
    using Dormeto.Models;

    /// <summary>
    /// Item detail view model.
    /// </summary>
    public class ItemDetailViewModel : BaseViewModel
    {
        public Item Item { get; set; }

        /// <summary>
        /// Item may be null, giving a null Title.
        /// </summary>
        public ItemDetailViewModel(Item item = null)
        {
            Title = item?.Text;
            Item = item;
        }

        /// <summary>
        /// Starts at one so the detail view never shows an empty quantity.
        /// </summary>
        int quantity = 1;
        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>The quantity.</value>
        public int Quantity
        {
            get { return quantity; }
            set { SetProperty(ref quantity, value); }
        }
    }
}
