/*
 * Edits the stored ballistic targets. The constructor loads the target array and the current index
 * from the calculator, and UpdateData copies the current target's name, range, angle, inclination
 * and stage into the controls. Each edit handler writes one field back into targets[curTarg] and
 * asks the calculator to save that index. Two selection handlers change the current target and
 * then refresh the controls. While UpdateData assigns the controls, displayUpdate is true, so the
 * change events those assignments raise return without saving.
 */
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.ComboBox;
using WindZero.Services;
using Xamarin.Forms;
using System;

namespace WindZero.Views
{
    public partial class TargetsPage : ContentPage
    {
        BallisticsCalculator bCalc = new BallisticsCalculator();
        BallisticsCalculator.Target[] targets;

        /// <summary>
        /// Set only between OnAppearing and OnDisappearing; UpdateData does nothing while it is
        /// false.
        /// </summary>
        bool pageIsActive;
        int curTarg;
        /// <summary>
        /// True only during UpdateData's control assignments, marking events raised by code rather
        /// than by the user.
        /// </summary>
        private bool displayUpdate;

        public TargetsPage()
        {
            InitializeComponent();
            targets = bCalc.getTargets();
            curTarg = bCalc.getCurrentTarget();

            TargetComboBox.SelectedIndex = curTarg;
        }
        

        protected override void OnAppearing()
        {
            base.OnAppearing();

            pageIsActive = true;
            // Re-reads the calculator's current target each time the page is shown, so the
            // controls match it.
            UpdateData();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            pageIsActive = false;
        }

        void UpdateData()
        {
            if (pageIsActive)
            {                
                // Must be set before the assignments below, because they raise the change and
                // selection handlers.
                displayUpdate = true;

                curTarg = bCalc.getCurrentTarget();
                TargetComboBox.SelectedIndex = curTarg;
                TargetName.Text =  targets[curTarg].targetName;
                Range.Value = targets[curTarg].range;
                Angle.Value = targets[curTarg].angle;
                Inclination.Value = targets[curTarg].inclination;
                Stage.Value = targets[curTarg].stage;

                displayUpdate = false;
            }
        }

        void TargetNum_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            if (displayUpdate)
                return;

            int selectedIndex = (sender as Picker).SelectedIndex;
            // An index of -1 means nothing is selected; the stored index is kept, and UpdateData
            // sets the picker back to it.
            if (selectedIndex != -1)
            {
                curTarg = selectedIndex;
                bCalc.setCurrentTarget(curTarg);
            }

            UpdateData();
        }

        void TargetName_Completed(System.Object sender, System.EventArgs e)
        {
            if (displayUpdate)
                return;

            string text = (sender as Entry).Text.Trim();
            targets[curTarg].targetName = text;
            bCalc.saveTarget(curTarg);
        }

        void Range_ValueChanged(System.Object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            if (displayUpdate)
                return;

            // The value is read through its string form, so a value of 300 becomes "300" and then
            // the integer 300.
            int range = Int32.Parse(e.Value.ToString());

            targets[curTarg].range = range;

            bCalc.saveTarget(curTarg);
        }

        void Angle_ValueChanged(System.Object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            if (displayUpdate)
                return;

            double angle = Double.Parse(e.Value.ToString());

            targets[curTarg].angle = angle;

            bCalc.saveTarget(curTarg);
        }

        void Inclination_ValueChanged(System.Object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            if (displayUpdate)
                return;

            double inclination = Double.Parse(e.Value.ToString());

            targets[curTarg].inclination = inclination;

            bCalc.saveTarget(curTarg);
        }

        void Stage_ValueChanged(System.Object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            if (displayUpdate)
                return;

            int stage = Int32.Parse(e.Value.ToString());

            targets[curTarg].stage = stage;

            bCalc.saveTarget(curTarg);
        }

        void TargetComboBox_SelectionChanged( object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (!displayUpdate && e.Value != null)
            {
                // The combo box value is one-based, so a value of 3 selects targets[2].
                curTarg = Int32.Parse(e.Value.ToString()) - 1;
                bCalc.setCurrentTarget(curTarg);

                UpdateData();
            }
        }
    }
}
