/*
 * Shows up to eight meters in fixed rows, each with an id, a time and a Show/Hide state, and lets
 * the user pick which ones to keep. When the page appears, each entry is marked subscribed or not
 * by looking up its id in the wind meter list. The rows then refresh every two seconds while the
 * page is showing. The row buttons toggle entries. Save copies the ids of subscribed entries, in
 * row order, into the wind meter slots and clears the rest; Reset calls ResetMeters; all three
 * bottom buttons close the page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WindZero.Controls;

namespace WindZero.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActiveMeters : ContentPage
    {
        /// <summary>
        /// Cleared when the page disappears, so the refresh loop stops at its next check.
        /// </summary>
        private bool pageIsActive;
        /// <summary>
        /// Counter for refresh loops; each new loop takes the next number, and only the loop
        /// holding the latest number keeps running.
        /// </summary>
        private int loopNumber;
        private WindMeterCollection wmc = new WindMeterCollection();
        private WindMeter[]         wm;
        private ActiveMeter[]       awm;

        public ActiveMeters()
        {
            InitializeComponent();
            
            // Both arrays are fetched once, so all later toggles and saves act on the arrays the
            // collection returned here.
            awm = wmc.GetActiveMeterCollection();
            wm  = wmc.GetWindMeterCollection();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            pageIsActive = true;

            // Update Subscribed and State of all activeMeters based
            // on if they are in the windMeter list:
            for (int i=0; i < wmc.GetMaxActiveMeterCount(); i++)
            {
                // A result of zero or more means the id was found in the wind meter list; a
                // negative result means it was not.
                if (wmc.FindMeter(awm[i].Mtrid) >= 0)
                {
                    awm[i].Subscribed = true;
                    awm[i].State      = "Show";
                }
                else
                {
                    awm[i].Subscribed = false;
                    awm[i].State      = "Hide";
                }
            }
            UpdateData();

            // The call is not awaited, and the loop runs UpdateData once more before its first
            // await, so the rows are filled twice in a row here.
            AnimationLoop(); 
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            pageIsActive = false;
        }

        void OnSizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the rows every two seconds for as long as the page is showing. Clearing
        /// pageIsActive, or a newer loop started when the page appears again, ends the loop at
        /// its next check, up to two seconds later.
        /// </summary>
        private async Task AnimationLoop()
        {
            int loop = ++loopNumber;
            // Also exits when OnAppearing has started a newer loop, so returning to the page
            // leaves only one loop running.
            while (pageIsActive && loop == loopNumber)
            {                
                UpdateData();
                
                await Task.Delay(TimeSpan.FromSeconds(2));
            }
        }

        /// <summary>
        /// Indexes awm[0] through awm[7] directly, so the array must hold at least eight entries,
        /// one per fixed row of labels.
        /// </summary>
        private void UpdateData()
        {
            Id1.Text    = awm[0].Mtrid;
            // Formats the time as 24-hour clock time, for example 14:05:09.
            Time1.Text  = awm[0].Utime.ToString("HH:mm:ss") ?? "";
            Show1.Text  = awm[0].State;

            Id2.Text    = awm[1].Mtrid;
            Time2.Text  = awm[1].Utime.ToString("HH:mm:ss") ?? "";
            Show2.Text  = awm[1].State;

            Id3.Text    = awm[2].Mtrid;
            Time3.Text  = awm[2].Utime.ToString("HH:mm:ss") ?? "";
            Show3.Text  = awm[2].State;

            Id4.Text    = awm[3].Mtrid;
            Time4.Text  = awm[3].Utime.ToString("HH:mm:ss") ?? "";
            Show4.Text  = awm[3].State;

            Id5.Text    = awm[4].Mtrid;
            Time5.Text  = awm[4].Utime.ToString("HH:mm:ss") ?? "";
            Show5.Text  = awm[4].State;

            Id6.Text    = awm[5].Mtrid;
            Time6.Text  = awm[5].Utime.ToString("HH:mm:ss") ?? "";
            Show6.Text  = awm[5].State;

            Id7.Text    = awm[6].Mtrid;
            Time7.Text  = awm[6].Utime.ToString("HH:mm:ss") ?? "";
            Show7.Text  = awm[6].State;

            Id8.Text    = awm[7].Mtrid;
            Time8.Text  = awm[7].Utime.ToString("HH:mm:ss") ?? "";
            Show8.Text  = awm[7].State;
        }

        async void Cancel_Pressed(object sender, EventArgs e)
        {
            await Shell.Current.Navigation.PopAsync();
        }

        async void Save_Pressed(object sender, EventArgs e)
        {
            // Copy the actuive meters with subscribed == true
            // to the windMeters:
            int num = 0;    // ID on windMeter
            // Example: with entries 1 and 4 subscribed and eight wind slots, wm[0] gets entry 1's
            // id and wm[1] gets entry 4's id.
            for (int i = 0; i < wmc.GetMaxActiveMeterCount(); i++)
            {
                if (awm[i].Subscribed == true)
                {
                    wm[num].ClearMeter();
                    wm[num].SetMeterID(awm[i].Mtrid);
                    num++;
                    // Stops once every wind slot is filled, so extra subscribed entries are
                    // dropped.
                    if (num >= wmc.GetMaxWindMeterCount())
                        break;
                }                                
            }

            // Clears every slot from num up, so a meter that was unsubscribed does not stay in the
            // wind list.
            for (int i = num; i < wmc.GetMaxWindMeterCount(); i++) 
            { 
                wm[i].ClearMeter(); 
            }

            await Shell.Current.Navigation.PopAsync();
        }

        async void Reset_Pressed(object sender, EventArgs e)
        {
            // Reset WindMeters to default and tell subscriber
            wmc.ResetMeters();
            await Shell.Current.Navigation.PopAsync();
        }

        /// <summary>
        /// Passing the entry by ref writes the change to the array element itself, whether
        /// ActiveMeter is a class or a struct.
        /// </summary>
        private string ChangeState(ref ActiveMeter am)
        {
            // An entry with an empty id always ends up hidden and unsubscribed, so pressing its
            // button never selects it.
            if (am.Mtrid == "")
            {
                am.Subscribed = false;
                am.State      = "Hide";
            }
            else
            if (am.Subscribed == true)
            {
                am.Subscribed = false;
                am.State      = "Hide";
            }
            else
            {
                am.Subscribed = true;
                am.State      = "Show";
            }
            return am.State;
        }

        private void Show1_Pressed(object sender, EventArgs e)
        {
            // The returned state is written straight to the button, so the label changes before
            // the next two-second refresh.
            Show1.Text = ChangeState(ref awm[0]);
        }

        private void Show2_Pressed(object sender, EventArgs e)
        {
            Show2.Text = ChangeState(ref awm[1]);
        }

        private void Show3_Pressed(object sender, EventArgs e)
        {
            Show3.Text = ChangeState(ref awm[2]);
        }

        private void Show4_Pressed(object sender, EventArgs e)
        {
            Show4.Text = ChangeState(ref awm[3]);
        }

        private void Show5_Pressed(object sender, EventArgs e)
        {
            Show5.Text = ChangeState(ref awm[4]);
        }

        private void Show6_Pressed(object sender, EventArgs e)
        {
            Show6.Text = ChangeState(ref awm[5]);
        }

        private void Show7_Pressed(object sender, EventArgs e)
        {
            Show7.Text = ChangeState(ref awm[6]);
        }

        private void Show8_Pressed(object sender, EventArgs e)
        {
            Show8.Text = ChangeState(ref awm[7]);
        }
    }
}
