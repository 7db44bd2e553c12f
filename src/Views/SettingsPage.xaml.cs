/*
 * Loads a saved address and port from the application's persisted properties into a Setting model,
 * binds the page to it for editing, and on save writes the values back and broadcasts them under
 * "UpdateSettings" through MessagingCenter.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dormeto.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public Models.Setting Setting { get; set; }

        public SettingsPage()
        {
            InitializeComponent();

            var ipAddress = string.Empty;
            if (Application.Current.Properties.ContainsKey("IpAddress"))
            {
                ipAddress = Application.Current.Properties["IpAddress"] as string;
            }

            // "8085" is used only when no Port key exists; a stored value that isn't a string
            // becomes null through the as cast.
            var port = "8085";
            if (Application.Current.Properties.ContainsKey("Port"))
            {
                port = Application.Current.Properties["Port"] as string;
            }

            Setting = new Models.Setting
            {
                IPAddress = ipAddress,
                Port = port
            };

            // Binding to the page itself means XAML bindings reach the values through the Setting
            // property.
            BindingContext = this;
        }

        private void Instructions_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("http://setup-instructions.example"));
        }
        
        private void Save_Clicked(object sender, EventArgs e)
        {
            Application.Current.Properties["IpAddress"] = Setting.IPAddress;
            Application.Current.Properties["Port"] = Setting.Port;

            Application.Current.SavePropertiesAsync();
            // Subscribers receive the same Setting instance the page keeps editing.
            MessagingCenter.Send(this, "UpdateSettings", Setting);
        }
    }
}
