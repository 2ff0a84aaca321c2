/*
 * Shows six targets' wind-drift settings (direction, drift factor, spin drift) and draws a bar
 * chart of each target's current crosswind drift. The constructor loads the settings from
 * Preferences, falling back to defaults, and copies them into the entries; finishing any entry
 * re-saves that whole column. While the page is visible, a timed loop repaints the chart every two
 * seconds. Each paint turns the wind meters' averaged speed and direction into a raw and a
 * smoothed drift per target, and passes them to the chart.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using WindZero.Models;
using WindZero.Views;
using WindZero.Controls;

namespace WindZero.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TargetDetails : ContentPage
    {
        /// <summary>
        /// Built with MAX_TARGETS slots. Its init flag makes the next paint call Init with the
        /// surface size before drawing, and its ymax comes from the drift range or from a MaxWspd
        /// message, whichever arrives last.
        /// </summary>
        WindBarChart tchart;
        /// <summary>
        /// Works with loopNumber to stop animation loops: a loop keeps running only while this is
        /// true and its own number is still the latest.
        /// </summary>
        bool pageIsActive;
        int loopNumber;
        WindMeterCollection wmc = new WindMeterCollection();
        /// <summary>
        /// These per-target arrays are refilled on every paint and handed to UpdateMarker; index i
        /// is target i+1.
        /// </summary>
        string[] tid;
        double[] dawspd;
        double[] fdrift;
        double[] drift;
        double[] maxmrkr;
        double[] minmrkr;
        bool[] init;
        bool[] status;
        /// <summary>
        /// Default only; the constructor overwrites it from the "Drift Range" preference.
        /// </summary>
        int drange = 15;
        /// <summary>
        /// The colors, entries and "T1".."T6" preference keys below are written out for exactly six
        /// targets, so this count must stay six unless they are extended too.
        /// </summary>
        const int MAX_TARGETS = 6;

        TargetList tlist;

        public TargetDetails()
        {
            InitializeComponent();
            tchart = new WindBarChart(MAX_TARGETS);
            tlist = new TargetList();
            // Marker color index matches the target index, so target 1 is red.
            tchart.mrkrclr[0] = SKColors.Red;
            tchart.mrkrclr[1] = SKColors.Green;
            tchart.mrkrclr[2] = SKColors.Blue;
            tchart.mrkrclr[3] = SKColors.DarkMagenta;
            tchart.mrkrclr[4] = SKColors.Goldenrod;
            tchart.mrkrclr[5] = SKColors.DarkOrange;

            tid = new string[MAX_TARGETS];
            dawspd = new double[MAX_TARGETS];
            fdrift = new double[MAX_TARGETS];
            drift = new double[MAX_TARGETS];
            init = new bool[MAX_TARGETS];
            status = new bool[MAX_TARGETS];
            maxmrkr = new double[MAX_TARGETS];
            minmrkr = new double[MAX_TARGETS];

            // A size change clears the chart's init flag so the next paint re-runs Init with the
            // new surface size.
            this.SizeChanged += OnSizeChanged;

            // The message carries the new maximum as text; UpdateMaxWspd parses it on the main
            // thread.
            MessagingCenter.Subscribe<SettingsPage, string>(this, "MaxWspd", (sender, e) =>
            {
                UpdateMaxWspd(e);
            });

             // Get Drift values from shared properties
             Double v;
            // A missing key gives the default text. An unparseable stored text leaves v at 0, and
            // a drift of 0 marks the target as disabled when painting.
            Double.TryParse(Preferences.Get("T1 Drift", ".162"), out v);
            tlist.Targets[0].Wdrift = v;
             Double.TryParse(Preferences.Get("T2 Drift", ".358"), out v);
            tlist.Targets[1].Wdrift = v;
             Double.TryParse(Preferences.Get("T3 Drift", ".691"), out v);
            tlist.Targets[2].Wdrift = v;
             Double.TryParse(Preferences.Get("T4 Drift", ".691"), out v);
            tlist.Targets[3].Wdrift = v;
             Double.TryParse(Preferences.Get("T5 Drift", ".850"), out v);
            tlist.Targets[4].Wdrift = v;
             Double.TryParse(Preferences.Get("T6 Drift", "1.00"), out v);
            tlist.Targets[5].Wdrift = v;

            Int32 n;
             // Direction is in degrees and is added to the wind direction before the crosswind
             // sine is taken; bad text gives 0.
             Int32.TryParse(Preferences.Get("T1 Dir", "0"), out n);
            tlist.Targets[0].Direction = n;
             Int32.TryParse(Preferences.Get("T2 Dir", "0"), out n);
            tlist.Targets[1].Direction = n;
             Int32.TryParse(Preferences.Get("T3 Dir", "0"), out n);
            tlist.Targets[2].Direction = n;
             Int32.TryParse(Preferences.Get("T4 Dir", "0"), out n);
            tlist.Targets[3].Direction = n;
             Int32.TryParse(Preferences.Get("T5 Dir", "0"), out n);
            tlist.Targets[4].Direction = n;
             Int32.TryParse(Preferences.Get("T6 Dir", "0"), out n);
            tlist.Targets[5].Direction = n;

             // Spin drift is added after the crosswind part, so it moves a target's drift even in
             // calm wind.
             Double.TryParse(Preferences.Get("T1 Spin", "0.0"), out v);
            tlist.Targets[0].Sdrift = v;
             Double.TryParse(Preferences.Get("T2 Spin", "0.0"), out v);
            tlist.Targets[1].Sdrift = v;
             Double.TryParse(Preferences.Get("T3 Spin", "0.0"), out v);
            tlist.Targets[2].Sdrift = v;
             Double.TryParse(Preferences.Get("T4 Spin", "0.0"), out v);
            tlist.Targets[3].Sdrift = v;
             Double.TryParse(Preferences.Get("T5 Spin", "0.0"), out v);
            tlist.Targets[4].Sdrift = v;
             Double.TryParse(Preferences.Get("T6 Spin", "0.0"), out v);
            tlist.Targets[5].Sdrift = v;

            // Display target values on screen
            Drift1.Text = tlist.Targets[0].Wdrift.ToString();
            Drift2.Text = tlist.Targets[1].Wdrift.ToString();
            Drift3.Text = tlist.Targets[2].Wdrift.ToString();
            Drift4.Text = tlist.Targets[3].Wdrift.ToString();
            Drift5.Text = tlist.Targets[4].Wdrift.ToString();
            Drift6.Text = tlist.Targets[5].Wdrift.ToString();

            Spin1.Text = tlist.Targets[0].Sdrift.ToString();
            Spin2.Text = tlist.Targets[1].Sdrift.ToString();
            Spin3.Text = tlist.Targets[2].Sdrift.ToString();
            Spin4.Text = tlist.Targets[3].Sdrift.ToString();
            Spin5.Text = tlist.Targets[4].Sdrift.ToString();
            Spin6.Text = tlist.Targets[5].Sdrift.ToString();

            Direction1.Text = tlist.Targets[0].Direction.ToString();
            Direction2.Text = tlist.Targets[1].Direction.ToString();
            Direction3.Text = tlist.Targets[2].Direction.ToString();
            Direction4.Text = tlist.Targets[3].Direction.ToString();
            Direction5.Text = tlist.Targets[4].Direction.ToString();
            Direction6.Text = tlist.Targets[5].Direction.ToString();

            // Get drift range value from shared properties
            Int32.TryParse(Preferences.Get("Drift Range", "15"), out drange);
            tchart.ymax = drange;
            DRange.Text = drange.ToString();
        }
        #region Save User Changed Values
        /*
         * Completing a Direction, Drift or Spin entry saves the values of that row.
         * Entering .0 for Drift deactivates target entry
         */
        private void Direction1_Completed(object sender, EventArgs e)
        {
            // Every direction handler saves all six rows, not just the one edited.
            SaveDirection();
        }
        private void Direction2_Completed(object sender, EventArgs e)
        {
            SaveDirection();
        }
        private void Direction3_Completed(object sender, EventArgs e)
        {
            SaveDirection();
        }
        private void Direction4_Completed(object sender, EventArgs e)
        {
            SaveDirection();
        }
        private void Direction6_Completed(object sender, EventArgs e)
        {
            SaveDirection();
        }
        private void Direction5_Completed(object sender, EventArgs e)
        {
            SaveDirection();
        }
        private void Drift1_Completed(object sender, EventArgs e)
        {
            SaveDrift();
        }

        private void Drift2_Completed(object sender, EventArgs e)
        {
            SaveDrift();
        }
        private void Drift3_Completed(object sender, EventArgs e)
        {
            SaveDrift();
        }

        private void Drift4_Completed(object sender, EventArgs e)
        {
            SaveDrift();
        }

        private void Drift5_Completed(object sender, EventArgs e)
        {
            SaveDrift();
        }

        private void Drift6_Completed(object sender, EventArgs e)
        {
            SaveDrift();
        }

        private void DRange_Completed(object sender, EventArgs e)
        {
            // Bad text stores drange 0, but the raw text is still saved, so the next start also
            // parses it to 0.
            Entry entry = sender as Entry;
            Int32 n;
            Int32.TryParse(entry.Text, out n);
            drange = n;
             Preferences.Set("Drift Range", entry.Text);
            tchart.ymax = drange;
            // Clearing init makes the next paint re-run Init so the new range takes effect.
            tchart.init = false;
            tchart.UpdateBkgd();
        }

        /// <summary>
        /// Reads all six direction entries. Preferences keep the raw text, and the constructor
        /// re-parses it on the next start.
        /// </summary>
        private void SaveDirection()
        {
            Int32 n;
            Int32.TryParse(Direction1.Text, out n);
            tlist.Targets[0].Direction = n;
             Preferences.Set("T1 Dir", Direction1.Text);
            Int32.TryParse(Direction2.Text, out n);
            tlist.Targets[1].Direction = n;
             Preferences.Set("T2 Dir", Direction2.Text);
            Int32.TryParse(Direction3.Text, out n);
            tlist.Targets[2].Direction = n;
             Preferences.Set("T3 Dir", Direction3.Text);
            Int32.TryParse(Direction4.Text, out n);
            tlist.Targets[3].Direction = n;
             Preferences.Set("T4 Dir", Direction4.Text);
            Int32.TryParse(Direction5.Text, out n);
            tlist.Targets[4].Direction = n;
             Preferences.Set("T5 Dir", Direction5.Text);
            Int32.TryParse(Direction6.Text, out n);
            tlist.Targets[5].Direction = n;
             Preferences.Set("T6 Dir", Direction6.Text);
        }

        /// <summary>
        /// Values parse as float and widen to double, so Wdrift may carry float rounding. Entering
        /// 0, a negative number or unparseable text makes Wdrift 0 or less, which disables that
        /// target at the next paint.
        /// </summary>
        private void SaveDrift()
        {
            float f;
            float.TryParse(Drift1.Text, out f);
            tlist.Targets[0].Wdrift = f;
             Preferences.Set("T1 Drift", Drift1.Text);
            float.TryParse(Drift2.Text, out f);
            tlist.Targets[1].Wdrift = f;
             Preferences.Set("T2 Drift", Drift2.Text);
            float.TryParse(Drift3.Text, out f);
            tlist.Targets[2].Wdrift = f;
             Preferences.Set("T3 Drift", Drift3.Text);
            float.TryParse(Drift4.Text, out f);
            tlist.Targets[3].Wdrift = f;
             Preferences.Set("T4 Drift", Drift4.Text);
            float.TryParse(Drift5.Text, out f);
            tlist.Targets[4].Wdrift = f;
             Preferences.Set("T5 Drift", Drift5.Text);
            float.TryParse(Drift6.Text, out f);
            tlist.Targets[5].Wdrift = f;
             Preferences.Set("T6 Drift", Drift6.Text);
            // Redraws the chart background without clearing init, so there is no re-Init.
            tchart.UpdateBkgd();
        }
        private void Spin1_Completed(object sender, EventArgs e)
        {
            SaveSpin();
        }

        private void Spin2_Completed(object sender, EventArgs e)
        {
            SaveSpin();
        }

        private void Spin3_Completed(object sender, EventArgs e)
        {
            SaveSpin();
        }

        private void Spin4_Completed(object sender, EventArgs e)
        {
            SaveSpin();
        }

        private void Spin5_Completed(object sender, EventArgs e)
        {
            SaveSpin();
        }

        private void Spin6_Completed(object sender, EventArgs e)
        {
            SaveSpin();
        }

        /// <summary>
        /// Spin drift may be negative or zero; unlike drift, a zero value does not disable the
        /// target.
        /// </summary>
        private void SaveSpin()
        {
            float f;
            float.TryParse(Spin1.Text, out f);
            tlist.Targets[0].Sdrift = f;
             Preferences.Set("T1 Spin", Spin1.Text);
            float.TryParse(Spin2.Text, out f);
            tlist.Targets[1].Sdrift = f;
             Preferences.Set("T2 Spin", Spin2.Text);
            float.TryParse(Spin3.Text, out f);
            tlist.Targets[2].Sdrift = f;
             Preferences.Set("T3 Spin", Spin3.Text);
            float.TryParse(Spin4.Text, out f);
            tlist.Targets[3].Sdrift = f;
             Preferences.Set("T4 Spin", Spin4.Text);
            float.TryParse(Spin5.Text, out f);
            tlist.Targets[4].Sdrift = f;
             Preferences.Set("T5 Spin", Spin5.Text);
            float.TryParse(Spin6.Text, out f);
            tlist.Targets[5].Sdrift = f;
             Preferences.Set("T6 Spin", Spin6.Text);
            tchart.UpdateBkgd();
        }
        #endregion

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The units are read each time the page appears, so a unit change made elsewhere shows
            // on return.
            WDrift.Text = "Wind Drift/" + wmc.GetUom();
            // Must be set before AnimationLoop starts, or the loop's first check fails and nothing
            // repaints.
            pageIsActive = true;
            tchart.UpdateBkgd();
            // Started without awaiting; returning to the page starts a new loop, and an older
            // loop still waiting ends at its next check.
            AnimationLoop();
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Any running loop exits at its next check, after its current two-second delay.
            pageIsActive = false;
        }

        void OnSizeChanged(object sender, EventArgs e)
        {
            tchart.init = false;
            tchart.UpdateBkgd();
        }

        async Task AnimationLoop()
        {
            // The loop ends on the first check after OnDisappearing clears the flag or a newer
            // loop starts, so a paint may still occur up to two seconds later.
            int loop = ++loopNumber;
            // Example: appear (loop 1), leave, then return within two seconds (loop 2). Loop 1
            // wakes with the flag true but 1 != 2 and exits, so only one loop keeps running.
            while (pageIsActive && loop == loopNumber)
            {
                // Drift is computed in the paint handler, not here, so drift values advance only
                // when the surface is repainted.
                TargetChrt.InvalidateSurface();
                await Task.Delay(TimeSpan.FromSeconds(2));  // Check total drift changes every 2 sec
            }
        }
        /// <summary>
        /// Computes each target's drift and draws its marker.
        /// </summary>
        void TargetChrt_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;

            // Get latest wind direction and speed.  Filter speed and get direction average
            double fltspd = wmc.GetAvgFilteredSpeed();
            int dir = wmc.GetAvgDir();
            // Used below as the weight on the newest drift, with the rest on the previous smoothed
            // value.
            double fct = wmc.GetFilter();

            double xmn = 0.0;
            double xmx = 0.0;
            wmc.FindAvgXwindMinMax(ref xmn, ref xmx);

            // For active targets, calculate the new drift and draw the marker
            double xcmp;
            for (int i = 0; i < MAX_TARGETS; i++)
            {
                // Target labels "1" to "6".
                tid[i] = (i + 1).ToString();    // initialize target id number
                // 0.01745329 is about pi/180, turning degrees into radians. Example: wind 30 plus
                // direction 60 gives sin(90°) = 1, so the whole filtered speed is crosswind; a sum
                // of 0 or 180 gives none.
                xcmp = Math.Sin((dir + tlist.Targets[i].Direction) * 0.01745329) * fltspd; // pease dir in degs to xwind comp
                // Example: crosswind 10, Wdrift .162, Sdrift 0.5 gives 1.62 + 0.5 = 2.12. The
                // float cast trims precision before the spin term is added.
                drift[i] = (float)(xcmp * tlist.Targets[i].Wdrift) + tlist.Targets[i].Sdrift;    // get new wdrift including spin drift
                // Example: fct 0.25, new drift 2.0, previous 1.0 gives 0.5 + 0.75 = 1.25. Every
                // paint, timed or not, advances this smoothing by one step.
                fdrift[i] = fct * drift[i] + (1.0 - fct) * tlist.Targets[i].Fwdrift; // filter all drifts

                // status and init below are set by the same Wdrift > 0 test, so they always agree.
                if (tlist.Targets[i].Wdrift <= 0.0)   // if Drift is <= 0 then target is disabled.
                    status[i] = false;
                else
                    status[i] = true;

                // Every target gets this no-data value on every paint.
                dawspd[i] = -999.0;    // -999 is set when data is not available 
                // Stores the smoothed value on the target; the next paint's filter step reads it
                // back from there.
                tlist.Targets[i].Fwdrift = fdrift[i];     // Set new Fdrift as new previous Fwdrift
                if (tlist.Targets[i].Wdrift > 0.0)  // if Drift is <= 0 then target is disabled.
                    init[i] = true;
                else
                    init[i] = false;

                // Min and max markers are reset to zero on every paint.
                maxmrkr[i] = 0;
                minmrkr[i] = 0;
            }
            // Init runs with the surface info first whenever init is cleared, as after a size or
            // range change; both branches draw the same markers.
            if (!tchart.init)
            {
                tchart.Init(e.Info);
                tchart.UpdateMarker(canvas, tid, drift, fdrift, init, dawspd, status, minmrkr, maxmrkr);
            }
            else
            {
                tchart.UpdateMarker(canvas, tid, drift, fdrift, init, dawspd, status, minmrkr, maxmrkr);
            }
        }
        private void UpdateMaxWspd(string s)
        {
            // The message may arrive off the UI thread, so the chart update is run on the main
            // thread. Bad text makes ymax 0. This does not clear init and is not saved here, and a
            // later drift-range entry replaces ymax.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Int32 i;
                Int32.TryParse(s, out i);
                tchart.ymax = i;
                tchart.UpdateBkgd();
            });
        }
    }
}
