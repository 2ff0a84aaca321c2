using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.ComboBox;
using WindZero.Controls;
using WindZero.Services;

namespace WindZero.Views
{
    /// <summary>
    /// Wind Value tab: the drift for the current profile and target now, its min and max over the
    /// bracket window, and the elevation and velocity, refreshed every 2 seconds while shown.
    /// </summary>
    public partial class HoldsPage : ContentPage
    {
        Label ChartHeading, MinAppSpd, AvgFilDrift, MaxAppSpd, MinLbl, MaxLbl;
        SKCanvasView HoldsChrt;
        Label Drop, Units, Velocity;
        SfComboBox ProfileComboBox;
        Label ProfileName;
        SfComboBox TargetComboBox;
        Label TargetName, LblRange;
        SfNumericTextBox Range, Angle, Inclination;
        Label LblDriftUnits;
        Picker DriftUnits, MaxMin;

        BallisticsCalculator bCalc = new BallisticsCalculator();
        WindMeterCollection wmc = new WindMeterCollection();
        BallisticsCalculator.TrajectoryOptions[] profiles;
        WindBarChart hchart;
        bool pageIsActive;
        int loopNumber;
        /// <summary>
        /// While true, the handlers return at once, so code filling the boxes does not write back.
        /// </summary>
        bool displayUpdate;
        /// <summary>
        /// Drift units: 0 MOA, 1 MIL.
        /// </summary>
        int du = 0;
        double drift, dmin, dmax;
        /// <summary>
        /// The target whose range, angle and inclination were last put into the profile; the first
        /// target, current at start, counts as applied.
        /// </summary>
        int appliedTarget = 0;

        public HoldsPage()
        {
            InitializeComponent();
            profiles = bCalc.getProfiles();

            // One chart row: the drift marker with the bracket's min and max marks.
            hchart = new WindBarChart(1);
            hchart.mrkrclr[0] = SKColors.Navy;
            int drange;
            Int32.TryParse(Preferences.Get("Drift Range", "15"), out drange);
            hchart.ymax = drange;
            HoldsChrt.SizeChanged += HoldsChrt_SizeChanged;

            displayUpdate = true;
            DriftUnits.SelectedIndex = du;
            MaxMin.SelectedItem = wmc.GetMaxMinWindow().ToString();
            displayUpdate = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            pageIsActive = true;
            // Profile and target may have been changed on their own tabs.
            if (bCalc.getCurrentTarget() != appliedTarget)
                ApplyTarget(bCalc.getCurrentTarget());
            UpdateData();
            hchart.UpdateBkgd();
            AnimationLoop();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            pageIsActive = false;
        }

        /// <summary>
        /// Shows the current profile and target and puts the profile's range, angle and
        /// inclination into the boxes.
        /// </summary>
        void UpdateData()
        {
            displayUpdate = true;
            int p = bCalc.getCurrentProfile();
            int t = bCalc.getCurrentTarget();
            ProfileComboBox.SelectedIndex = p;
            ProfileName.Text = profiles[p].profileName;
            TargetComboBox.SelectedIndex = t;
            TargetName.Text = bCalc.getTargets()[t].targetName;
            Range.Value = profiles[p].range;
            Angle.Value = profiles[p].angle;
            Inclination.Value = profiles[p].lookAngle;
            displayUpdate = false;
        }

        async Task AnimationLoop()
        {
            // A newer loop, started when the page appears again, ends this one.
            int loop = ++loopNumber;
            while (pageIsActive && loop == loopNumber)
            {
                drift = wmc.CalcWindDrift(du);
                wmc.FindDriftMinMax(ref dmin, ref dmax);
                AvgFilDrift.Text = drift.ToString("F1");
                MinAppSpd.Text = dmin.ToString("F1");
                MaxAppSpd.Text = dmax.ToString("F1");
                Drop.Text = wmc.GetCalcDrop().ToString("F1");
                Velocity.Text = wmc.GetCalcVelocity().ToString("F0");
                HoldsChrt.InvalidateSurface();
                await Task.Delay(TimeSpan.FromSeconds(2));
            }
        }

        void HoldsChrt_SizeChanged(object sender, EventArgs e)
        {
            // A new size gives a new, blank surface: the chart is set up and drawn whole again.
            hchart.init = false;
            hchart.UpdateBkgd();
        }

        void HoldsChrt_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            if (!hchart.init)
                hchart.Init(e.Info);
            hchart.UpdateMarker(canvas, new string[] { "" }, new double[] { drift }, new double[] { drift }, new bool[] { true },
                new double[] { drift }, new bool[] { true }, new double[] { dmin }, new double[] { dmax });
        }

        void ProfileComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (displayUpdate || e.Value == null)
                return;
            bCalc.setCurrentProfile(Int32.Parse(e.Value.ToString()) - 1);
            UpdateData();
        }

        void TargetComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (displayUpdate || e.Value == null)
                return;
            ApplyTarget(Int32.Parse(e.Value.ToString()) - 1);
            UpdateData();
        }

        /// <summary>
        /// Makes target t current and puts its range, angle and inclination into the current profile.
        /// </summary>
        void ApplyTarget(int t)
        {
            bCalc.setCurrentTarget(t);
            BallisticsCalculator.Target target = bCalc.getTargets()[t];
            int p = bCalc.getCurrentProfile();
            bCalc.setCurrentRange(target.range);
            profiles[p].angle = target.angle;
            profiles[p].lookAngle = target.inclination;
            appliedTarget = t;
        }

        void Range_ValueChanged(object sender, ValueEventArgs e)
        {
            if (displayUpdate)
                return;
            bCalc.setCurrentRange(Int32.Parse(e.Value.ToString()));
        }

        void Angle_ValueChanged(object sender, ValueEventArgs e)
        {
            if (displayUpdate)
                return;
            profiles[bCalc.getCurrentProfile()].angle = Double.Parse(e.Value.ToString());
        }

        void Inclination_ValueChanged(object sender, ValueEventArgs e)
        {
            if (displayUpdate)
                return;
            profiles[bCalc.getCurrentProfile()].lookAngle = Double.Parse(e.Value.ToString());
        }

        void DriftUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DriftUnits.SelectedIndex == -1)
                return;
            du = DriftUnits.SelectedIndex;
            Units.Text = DriftUnits.SelectedItem.ToString();
        }

        /// <summary>
        /// Bracket window in seconds; WMPage reads the saved length at the next start.
        /// </summary>
        void MaxMin_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (displayUpdate || MaxMin.SelectedIndex == -1)
                return;
            string str = MaxMin.SelectedItem.ToString();
            wmc.SetMaxMinWindow(Int32.Parse(str));
            Preferences.Set("Window Length", str);
        }
    }
}
