namespace Dormeto.ViewModels
{
    using Xamarin.Forms;

    using MvvmHelpers;
    using Dormeto.Models;
    using Dormeto.Services;

    /// <summary>
    /// Base view model.
    /// </summary>
    public class BaseViewModel : ObservableObject
	{
        /// <summary>
        /// Gets the data store.
        /// </summary>
        /// <value>The data store.</value>
        public IDataStore<Item> DataStore => 
            DependencyService.Get<IDataStore<Item>>();

        /// <summary>
        /// Gets the rest service.
        /// </summary>
        /// <value>The rest service.</value>
        public IRestService RestService => 
            DependencyService.Get<IRestService>();

        /// <summary>
        /// Backing field for IsBusy; write it only through the property so SetProperty can raise
        /// change notification.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:Dormeto.ViewModels.BaseViewModel"/> is busy.
        /// </summary>
        /// <value><c>true</c> if is busy; otherwise, <c>false</c>.</value>
		public bool IsBusy
        {
            get { return isBusy; }
            // SetProperty compares and notifies; assigning the field directly would leave bound
            // views showing the old value.
            set { SetProperty(ref isBusy, value); }
        }
        
        /// <summary>
        /// Starts empty rather than null so a bound title shows blank text before any view model
        /// sets it.
        /// </summary>
        string title = string.Empty;
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }
	}
}
