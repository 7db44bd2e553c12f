namespace Dormeto.Models
{
    using System.Globalization;
    using System.Text.RegularExpressions;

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
            set
            {
                SetProperty(ref description, value);

                // Every reading that begins with a number goes into the history, repeated or not.
                var number = Regex.Match(value ?? string.Empty, @"^-?\d+(\.\d+)?");
                if (number.Success)
                    Points.Add(double.Parse(number.Value, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Gets the history of readings.
        /// </summary>
        public ObservableRangeCollection<double> Points { get; } = new ObservableRangeCollection<double>();

        /// <summary>
        /// Drops the history of readings.
        /// </summary>
        public void ClearPoints()
        {
            Points.Clear();
        }
    }
}
