namespace Dormeto.Models
{
    using MvvmHelpers;

    /// <summary>
    /// A sensor: its name and its latest reading.
    /// </summary>
    public class Item : ObservableObject
    {
        string text;
        public string Text
        {
            get { return text; }
            set { SetProperty(ref text, value); }
        }

        string description;
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        /// <summary>
        /// Drops the history of readings.
        /// </summary>
        public void ClearPoints()
        {
        }
    }
}
