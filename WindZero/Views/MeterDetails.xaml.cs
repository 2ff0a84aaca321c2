/*
 * Shows a status and settings page for three wind meters taken from a WindMeterCollection. While
 * the page is visible, a loop refreshes each meter's readings every two seconds, along with the
 * meter ID held in each display slot. Buttons swap two slots of the display order array in place
 * and announce the change through MessagingCenter. Pickers set each meter's colour, save it in
 * Preferences and announce it. Numeric boxes pass direction offsets and weight factors straight to
 * the meter objects. Meters are reached by fixed indexes 0 to 2, so the collection must hold at
 * least three.
 */
using System;
using System.Resources;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Syncfusion.SfNumericTextBox.XForms;

using WindZero.Controls;

namespace WindZero.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeterDetails : ContentPage
    {
        /// <summary>
        /// Display slots in order, each holding a 1-based meter number. The meter for slot i is
        /// read as wm[displayorder[i] - 1], so every value must lie between 1 and the length of wm.
        /// </summary>
        private int[] displayorder;
        private WindMeterCollection wmc = new WindMeterCollection();
        private int mtrNumber;
        private WindMeter[] wm;
        /// <summary>
        /// Set in OnAppearing and cleared in OnDisappearing. The refresh loop checks it once per
        /// pass, so updates stop up to about two seconds after the page hides.
        /// </summary>
        private bool pageIsActive;
        /// <summary>
        /// Supplies both the picker item names and the swatch colours. A picked name is also passed
        /// to wmc.LookupSKColor, and the SkiaSharp colour it returns goes to the meter.
        /// </summary>
        private Dictionary<string, Color> nameToColor = new Dictionary<string, Color>
        {
            { "Red", Color.Red },
            { "Green", Color.Green },
            { "Blue", Color.Blue },
            { "Fuchsia", Color.Fuchsia },
            { "Gray", Color.Gray },
            { "Aqua", Color.Aqua },
            { "Lime", Color.Lime },
            { "Gold", Color.Gold },
            { "Navy", Color.Navy },
            { "Olive", Color.Olive },
            { "Purple", Color.Purple },
            { "Yellow", Color.Yellow },
            { "Teal", Color.Teal },
        };

        public MeterDetails()
        {
            InitializeComponent();

            wm = wmc.GetWindMeterCollection();
            displayorder = wmc.GetDisplayOrder();

            // All three pickers get the same names in the same order, so an item index means the
            // same colour in each.
            foreach (var colorName in nameToColor.Keys)
            {
                MtrColorPicker1.Items.Add(colorName);
                MtrColorPicker2.Items.Add(colorName);
                MtrColorPicker3.Items.Add(colorName);
            }

            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var width = displayInfo.Width;
            var height = displayInfo.Height;
            var Density = displayInfo.Density;
            // Width is in pixels, so dividing by Density gives device-independent units: a quarter
            // of the screen less 5 units. For example, width 1080 and density 3 give (1080 - 15) /
            // 12 = 88.75.
            double newWidth = (width - 5 * Density) / (Density * 4);
            MtrNumLabel.WidthRequest = newWidth;
            MtrNumber1.WidthRequest = newWidth;
            MtrNumber2.WidthRequest = newWidth;
            MtrNumber3.WidthRequest = newWidth;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            pageIsActive = true;

            // Selecting the meter's stored name raises SelectedIndexChanged when the index
            // changes, and that handler saves and broadcasts the colour again.
            MtrColorPicker1.SelectedItem = wm[0].GetMeterColor();
            MtrColorPicker2.SelectedItem = wm[1].GetMeterColor();
            MtrColorPicker3.SelectedItem = wm[2].GetMeterColor();

            // The loop is started without awaiting, so OnAppearing returns at once. Each pass
            // resumes after its delay on the UI thread, where labels may be changed.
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


        async Task AnimationLoop()
        {
            while (pageIsActive)
            {
                MtrName1.Text = wm[0].GetMeterID();
                MtrVel1.Text = wm[0].GetFilteredWindSpeedDbl().ToString("F1");
                MtrDir1.Text = String.Format("{0}", wm[0].GetWindDir());
                MtrRssi1.Text = String.Format("{0}", wm[0].GetRSSI());
                MtrBatt1.Text = wm[0].GetBattV().ToString("F1");
                MtrTime1.Text = wm[0].GetUpdTime().ToString("HH:mm:ss");
                MtrStatus1.Text = wm[0].Status ? "Updating" : "Stopped";
                // Order labels show the meter in each display slot, which can differ from the
                // meter shown in the same row.
                Order1.Text = wm[displayorder[0]-1].GetMeterID();

                MtrName2.Text = wm[1].GetMeterID();
                MtrVel2.Text = wm[1].GetFilteredWindSpeedDbl().ToString("F1");
                MtrDir2.Text = String.Format("{0}", wm[1].GetWindDir());
                MtrRssi2.Text = String.Format("{0}", wm[1].GetRSSI());
                MtrBatt2.Text = wm[1].GetBattV().ToString("F1");
                MtrTime2.Text = wm[1].GetUpdTime().ToString("HH:mm:ss");
                MtrStatus2.Text = wm[1].Status ? "Updating" : "Stopped";
                Order2.Text = wm[displayorder[1]-1].GetMeterID();

                MtrName3.Text = wm[2].GetMeterID();
                MtrVel3.Text = wm[2].GetFilteredWindSpeedDbl().ToString("F1");
                MtrDir3.Text = String.Format("{0}", wm[2].GetWindDir());
                MtrRssi3.Text = String.Format("{0}", wm[2].GetRSSI());
                MtrBatt3.Text = wm[2].GetBattV().ToString("F1");
                MtrTime3.Text = wm[2].GetUpdTime().ToString("HH:mm:ss");
                MtrStatus3.Text = wm[2].Status ? "Updating" : "Stopped";
                Order3.Text = wm[displayorder[2]-1].GetMeterID();


                // Wait before updating again
                await Task.Delay(TimeSpan.FromSeconds(2));
            }
        }
        /// <summary>
        /// Swaps slots 1 and 2, so order {1,2,3} becomes {2,1,3} and Order1 then shows meter 2's
        /// ID. The message text names the button pressed, not the resulting order.
        /// </summary>
        void NextBtn1_Pressed(object sender, EventArgs e)
        {
            var tmp = displayorder[0];
            displayorder[0] = displayorder[1];
            displayorder[1] = tmp;
            UpdOrder();    // displayorder changed for MeterPage
            MessagingCenter.Send(this, "ChangeDisplayOrder", "1");
        }
        void NextBtn2_Pressed(object sender, EventArgs e)
        {
            var tmp = displayorder[1];
            displayorder[1] = displayorder[2];
            displayorder[2] = tmp;
            UpdOrder();    // displayorder changed for MeterPage
            MessagingCenter.Send(this, "ChangeDisplayOrder", "2");
        }

        /// <summary>
        /// Swaps slot 3 with slot 1, so {1,2,3} becomes {3,2,1}.
        /// </summary>
        void NextBtn3_Pressed(object sender, EventArgs e)
        {
            var tmp = displayorder[2];
            displayorder[2] = displayorder[0];
            displayorder[0] = tmp;
            UpdOrder();    // displayorder changed for MeterPage
            MessagingCenter.Send(this, "ChangeDisplayOrder", "3");
        }

        /// <summary>
        /// Updates the slot labels at once instead of waiting up to two seconds for the refresh
        /// loop.
        /// </summary>
        private void UpdOrder()
        {
            Order1.Text = wm[displayorder[0] - 1].GetMeterID();
            Order2.Text = wm[displayorder[1] - 1].GetMeterID();
            Order3.Text = wm[displayorder[2] - 1].GetMeterID();
        }

        private void MtrColorPicker1_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;
            // SelectedIndex is -1 when no item is selected, which leaves no name to apply.
            if (picker.SelectedIndex == -1) return;
            string selectedColorName = picker.Items[picker.SelectedIndex];
            // The name picks the drawing colour kept by the meter, while nameToColor gives the
            // Xamarin colour for the swatch below.
            SKColor selectedColor = wmc.LookupSKColor(selectedColorName);
            wm[0].SetMeterColors(selectedColorName, selectedColor);
            // Indexing throws for an unknown key, but picker items come only from the dictionary's
            // keys.
            ClrBox1.BackgroundColor = nameToColor[selectedColorName];
            Preferences.Set("Meter1 Color", selectedColorName);
            // The message carries only the colour name, not which meter changed.
            MessagingCenter.Send(this, "MeterClr", selectedColorName);
        }
        private void MtrColorPicker2_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;
            if (picker.SelectedIndex == -1) return;
            string selectedColorName = picker.Items[picker.SelectedIndex];
            SKColor selectedColor = wmc.LookupSKColor(selectedColorName);
            wm[1].SetMeterColors(selectedColorName, selectedColor);
            ClrBox2.BackgroundColor = nameToColor[selectedColorName];
            Preferences.Set("Meter2 Color", selectedColorName);
            MessagingCenter.Send(this, "MeterClr", selectedColorName);
        }

        private void MtrColorPicker3_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;
            if (picker.SelectedIndex == -1) return;
            string selectedColorName = picker.Items[picker.SelectedIndex];
            SKColor selectedColor = wmc.LookupSKColor(selectedColorName);
            wm[2].SetMeterColors(selectedColorName, selectedColor);
            ClrBox3.BackgroundColor = nameToColor[selectedColorName];
            Preferences.Set("Meter3 Color", selectedColorName);
            MessagingCenter.Send(this, "MeterClr", selectedColorName);
        }
        private void DirOffset1_ValueChanged(object sender, ValueEventArgs e)
        {   
            // The value arrives as an object and is converted to an integer through its string
            // form before it is stored as the meter's direction offset.
            int offset = int.Parse(e.Value.ToString());
            wm[0].SetDirOffset(offset);
        }
        private void DirOffset2_ValueChanged(object sender, ValueEventArgs e)
        {    
            int offset = int.Parse(e.Value.ToString());
            wm[1].SetDirOffset(offset);
        }
        private void DirOffset3_ValueChanged(object sender, ValueEventArgs e)
        {   
          int offset = int.Parse(e.Value.ToString());
          wm[2].SetDirOffset(offset);
        }
        private async void ActiveMeters_Pressed(object sender, EventArgs e)
        {
            // Opens the ActiveMeters page on top of this one in the navigation stack.
            Navigation.PushAsync(new ActiveMeters());
        }
        private void WeightFactor1_ValueChanged(object sender, ValueEventArgs e)
        {   
            // Uses the same string-based conversion, here to double, before handing the factor to
            // the first meter.
            double wf = double.Parse(e.Value.ToString());
            wm[0].SetWgtFactor(wf);
        }
        private void WeightFactor2_ValueChanged(object sender, ValueEventArgs e)
        {   
            double wf = double.Parse(e.Value.ToString());
            wm[1].SetWgtFactor(wf);
        }
        private void WeightFactor3_ValueChanged(object sender, ValueEventArgs e)
        {   
          double wf = double.Parse(e.Value.ToString());
            wm[2].SetWgtFactor(wf);
        }
    }
}
