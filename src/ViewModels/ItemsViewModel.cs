/*
 * Polls a REST service about once a second for sensor readings and copies each reading's
 * description onto the item in Items with the same Text. Connect reads the saved address and port
 * from the application properties, raises KeepRunning and starts a numbered polling loop. Each
 * RunUpdate pass runs on a background task, and its finally block asks UpdateUI to schedule the
 * next pass on a one-shot timer. Disconnect only lowers KeepRunning, so the loop ends at its next
 * check. Readings only update entries already placed in Items by ExecuteLoadItemsCommand.
 */
namespace Dormeto.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using System.Linq;

    using Xamarin.Forms;
    using Microsoft.Azure.Mobile.Analytics;

    using MvvmHelpers;
    using Dormeto.ViewModels;
    using Dormeto.Views;
    using Dormeto.Models;

    public class ItemsViewModel : BaseViewModel
    {
        public ObservableRangeCollection<Item> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        /// <summary>
        /// Background tasks and timer callbacks read this flag, and it is the only signal that
        /// stops the polling loop.
        /// </summary>
        public bool KeepRunning = false;
        string IpAddress = null;
        string Port = null;
        /// <summary>
        /// Each Connect increments this counter, and each loop carries the number it started with.
        /// For example, after two quick Connects the first loop holds 1 while this field holds 2,
        /// so that loop stops rescheduling itself and only the second keeps running.
        /// </summary>
        int connection = 0;

        public ItemsViewModel()
        {
            Title = "Dormeto";
            Items = new ObservableRangeCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        public void Connect()
        {
            // If a key is missing, the previous IpAddress or Port value stays in place, which is
            // null on first use.
            if (Application.Current.Properties.ContainsKey("IpAddress"))
                IpAddress = Application.Current.Properties["IpAddress"] as string;
            if (Application.Current.Properties.ContainsKey("Port"))
                Port = Application.Current.Properties["Port"] as string;

            Analytics.TrackEvent("Connect Clicked");
            KeepRunning = true;
            RunUpdate(++connection);
        }

        public void Disconnect()
        {
            Analytics.TrackEvent("Disconnect Clicked");
            KeepRunning = false;
        }

        private void RunUpdate(int connection)
        {
            // The async lambda is not awaited, so RunUpdate returns at once and the request runs
            // off the calling thread.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var get_task = RestService.GetItemsAsync(IpAddress, Port);
                    // The response only counts if it arrives within one second without failing and
                    // the user has not disconnected meanwhile; a late, failed or post-disconnect
                    // answer falls to the clearing branch instead.
                    if (await Task.WhenAny(get_task, Task.Delay(1000)) == get_task
                        && get_task.Status == TaskStatus.RanToCompletion && KeepRunning)
                    {
                        // Result is safe to read here because this task has completed successfully.
                        foreach (var item in get_task.Result)
                        {
                            // Items and its elements are bound to the UI, so the update is
                            // marshalled to the main thread. Each closure captures its own foreach
                            // variable.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                var sensor = Items.First(i => i.Text == item.Text);
                                sensor.Description = item.Description;
                            });
                        }
                    }
                    // if we don't get a response in time just set an empty description
                    else
                    {
                        foreach (var item in Items)
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                item.Description = string.Empty;
                            });
                            // After a disconnect, each item's points are cleared as well as its
                            // description.
                            if (KeepRunning == false)
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    item.ClearPoints();
                                });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the pass are reported to analytics and swallowed, so the
                    // finally block still decides whether to continue.
                    Analytics.TrackEvent("EX: RunUpdate()", new System.Collections.Generic.Dictionary<string, string> {
                        { "Exception Message", ex.Message }
                    });
                }
                finally
                {
                    // Each pass schedules the next only while connected and no later Connect has
                    // started a loop of its own, so polling stops on its own after Disconnect
                    // without cancelling anything.
                    if (KeepRunning && connection == this.connection)
                        UpdateUI(connection);
                }
            });
        }

        private void UpdateUI(int connection)
        {
            // Returning false makes the timer fire only once. Repetition comes from RunUpdate
            // calling UpdateUI again, so each loop has a single pending pass.
            Device.StartTimer(TimeSpan.FromSeconds(1), () => 
            {
                RunUpdate(connection);
                return false;
            });
        }

        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                // The list is rebuilt from six fixed sensor names with empty descriptions, and
                // ReplaceRange swaps them in as one batch.
                Items.Clear();
                var items = new System.Collections.Generic.List<Item>();
                items.Add(new Item() { Text = "CPU Temp", Description = string.Empty });
                items.Add(new Item() { Text = "CPU Load", Description = string.Empty });
                items.Add(new Item() { Text = "Memory Usage", Description = string.Empty });
                items.Add(new Item() { Text = "GPU Temp", Description = string.Empty });
                items.Add(new Item() { Text = "GPU Load", Description = string.Empty });
                items.Add(new Item() { Text = "GPU Memory Usage", Description = string.Empty });
                Items.ReplaceRange(items);
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("EX: ExecuteLoadItemsCommand()", new System.Collections.Generic.Dictionary<string, string> {
                    { "Exception Message", ex.Message }
                });
            }
        }


    }
}
