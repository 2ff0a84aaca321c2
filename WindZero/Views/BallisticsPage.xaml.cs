/*
 * Shows the calculator's current profile in the page's controls and writes every edit back into
 * that profile. The profiles array is read once in the constructor, and both directions go through
 * it by the index curProf. UpdateData runs when the page appears and after the profile combo box
 * switches the calculator's current profile. Setting_Changed copies every control, not just the
 * one that changed, into the profile and then calls saveProfile with the same index. The
 * displayUpdate flag is what separates these two paths.
 */
using System;
using Syncfusion.XForms.ComboBox;
using WindZero.Services;
using Xamarin.Forms;

namespace WindZero.Views
{
    /// <summary>
    /// Profiles tab: the chosen profile's ballistics. Each change goes into the profile and
    /// saveProfile writes it to ProfileN.json.
    /// </summary>
    public partial class BallisticsPage : ContentPage
    {
        BallisticsCalculator bCalc = new BallisticsCalculator();
        /// <summary>
        /// Read once in the constructor; UpdateData and Setting_Changed both index it by curProf,
        /// so edits land in the entry that was shown.
        /// </summary>
        BallisticsCalculator.TrajectoryOptions[] profiles;
        /// <summary>
        /// Drag curve numbers as the calculator has them, in the order of the DragCurve items.
        /// </summary>
        readonly int[] dragCurves = { 1, 2, 4, 5, 6, 7, 8 };

        /// <summary>
        /// Set only in UpdateData, from the calculator's current profile, so Setting_Changed writes
        /// back to the profile the controls were filled from.
        /// </summary>
        int curProf;
        private bool displayUpdate;

        public BallisticsPage()
        {
            InitializeComponent();
            profiles = bCalc.getProfiles();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UpdateData();
        }

        /// <summary>
        /// Fills the controls from the current profile; the guard keeps the change handler from
        /// saving the values straight back.
        /// </summary>
        void UpdateData()
        {
            displayUpdate = true;

            curProf = bCalc.getCurrentProfile();
            BallisticsCalculator.TrajectoryOptions p = profiles[curProf];
            // Index curProf selects the item numbered curProf + 1, matching the 1-based numbers
            // that ProfileComboBox_SelectionChanged parses back.
            ProfileComboBox.SelectedIndex = curProf;
            ProfileName.Text = p.profileName;
            Bc.Value = p.bc;
            // Array.IndexOf gives -1 for a curve number not in dragCurves (3, for example), which
            // leaves DragCurve with no selection.
            DragCurve.SelectedIndex = Array.IndexOf(dragCurves, p.dragCurve);
            MuzzleVelocity.Value = p.v0;
            BulletWeight.Value = p.bulletWeight;
            BulletDiameter.Value = p.bulletDiameter;
            BulletLength.Value = p.bulletLength;
            TwistRate.Value = p.twistRate;
            // Any negative twistDirection shows item 1 and zero or positive shows item 0;
            // Setting_Changed maps these back to -1 and 1, so a stored 0 is saved as 1 after any
            // edit.
            TwistDirection.SelectedIndex = p.twistDirection < 0 ? 1 : 0;
            ScopeHeight.Value = p.scopeHeight;
            ZeroRange.Value = p.zeroRange;
            Temperature.Value = p.temperature;
            Pressure.Value = p.pressure;
            Humidity.Value = p.humidity;
            Latitude.Value = p.latitude;
            Azimuth.Value = p.azimuth;
            SpinDrift.IsToggled = p.useSpinDrift;
            Coriolis.IsToggled = p.useCoriolis;
            AeroJump.IsToggled = p.useAerodynamicJump;
            WindZones.IsToggled = p.useWindZones;
            // Index 0, 1 and 2 of meterID and windStartRange fill the Zone1, Zone2 and Zone3
            // controls.
            Zone1Meter.Value = p.meterID[0];
            Zone2Meter.Value = p.meterID[1];
            Zone3Meter.Value = p.meterID[2];
            Zone1Start.Value = p.windStartRange[0];
            Zone2Start.Value = p.windStartRange[1];
            Zone3Start.Value = p.windStartRange[2];

            displayUpdate = false;
        }

        void ProfileComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // The guard also stops the SelectedIndex set inside UpdateData from re-entering here;
            // e.Value is null when the box has no selection.
            if (displayUpdate || e.Value == null)
                return;

            // The combo box shows profile numbers counting from 1.
            bCalc.setCurrentProfile(Int32.Parse(e.Value.ToString()) - 1);
            // Rereads the current profile from the calculator, so curProf and all controls now
            // follow the newly chosen profile.
            UpdateData();
        }

        /// <summary>
        /// Any edited control: all values go into the current profile, which is then saved.
        /// </summary>
        void Setting_Changed(object sender, EventArgs e)
        {
            if (displayUpdate)
                return;

            BallisticsCalculator.TrajectoryOptions p = profiles[curProf];
            p.profileName = ProfileName.Text.Trim();
            p.bc = Convert.ToDouble(Bc.Value);
            p.dragCurve = dragCurves[DragCurve.SelectedIndex];
            p.v0 = Convert.ToDouble(MuzzleVelocity.Value);
            p.bulletWeight = Convert.ToDouble(BulletWeight.Value);
            p.bulletDiameter = Convert.ToDouble(BulletDiameter.Value);
            p.bulletLength = Convert.ToDouble(BulletLength.Value);
            p.twistRate = Convert.ToDouble(TwistRate.Value);
            p.twistDirection = TwistDirection.SelectedIndex == 1 ? -1 : 1;
            p.scopeHeight = Convert.ToDouble(ScopeHeight.Value);
            // Convert.ToInt32 rounds halves to even: a zero range of 100.5 is stored as 100, and
            // 101.5 as 102.
            p.zeroRange = Convert.ToInt32(ZeroRange.Value);
            p.temperature = Convert.ToDouble(Temperature.Value);
            p.pressure = Convert.ToDouble(Pressure.Value);
            p.humidity = Convert.ToDouble(Humidity.Value);
            p.latitude = Convert.ToDouble(Latitude.Value);
            p.azimuth = Convert.ToDouble(Azimuth.Value);
            p.useSpinDrift = SpinDrift.IsToggled;
            p.useCoriolis = Coriolis.IsToggled;
            p.useAerodynamicJump = AeroJump.IsToggled;
            p.useWindZones = WindZones.IsToggled;
            // Meter numbers are rounded the same way as the zero range.
            p.meterID[0] = Convert.ToInt32(Zone1Meter.Value);
            p.meterID[1] = Convert.ToInt32(Zone2Meter.Value);
            p.meterID[2] = Convert.ToInt32(Zone3Meter.Value);
            p.windStartRange[0] = Convert.ToDouble(Zone1Start.Value);
            p.windStartRange[1] = Convert.ToDouble(Zone2Start.Value);
            p.windStartRange[2] = Convert.ToDouble(Zone3Start.Value);

            // Runs on every single control change and saves the whole profile each time.
            bCalc.saveProfile(curProf);
        }
    }
}
