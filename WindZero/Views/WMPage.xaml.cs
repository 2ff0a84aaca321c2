using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using System.Text.Json;
using System.Threading.Tasks;
using WindZero.Services;
using WindZero.Controls;
using Syncfusion.SfNumericTextBox.XForms;

namespace WindZero.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class WMPage : ContentPage
    {
        /// <summary>
        /// Slots 0..2 of wm, wi and the line_clr arrays always describe the same meter; the paint
        /// handlers and settings callbacks index them by that fixed position.
        /// </summary>
        WindMeter[] wm;
		WindMeterCollection wmc;
		WindIndicator[] wi;
		StripChart ws, wa, wd;
		BlueTooth bt;
        ExportData exportInfo;
		/// <summary>
		/// Display order from the collection, one entry per grid column; UpdateDisplayOrder reads
		/// the values 1..3 to decide which meter sits in which column.
		/// </summary>
		int[] dorder;
		bool pageIsActive = false;
		bool animation_running = false;
		bool visible = false;
		int plotdir;
		/// <summary>
		/// Half-width in degrees of the wind direction chart around the base direction; the chart
		/// spans limit - range to limit + range.
		/// </summary>
		int wdirRange;
		const int MAX_MTR = 3;
		String histFileName;
		Color bgbuttoncolor;
		bool first_pass = false;
		/// <summary>
		/// Counts 2 second loop ticks since the status label was last set; past 10 (about 22
		/// seconds) the label is blanked.
		/// </summary>
		int slblcnt = 0;

		public WMPage()
        {
            InitializeComponent();
			Routing.RegisterRoute("meterdetails", typeof(MeterDetails));

			wi = new WindIndicator[MAX_MTR];
				wi[0] = new WindIndicator();
				wi[1] = new WindIndicator();
				wi[2] = new WindIndicator();
			ws = new StripChart();
			wa = new StripChart();
			wd = new StripChart();

			//Set up the wind meter collection
			wmc = new WindMeterCollection();
			wmc.AddMeters();
			wm = wmc.GetWindMeterCollection();
			bt = new BlueTooth();
			bt.SetWmc(wmc);
			dorder = wmc.GetDisplayOrder();
			// The receiver name defaults to "WZ1" when none was saved.
			wmc.SetWMRName(Preferences.Get("WMReceiver ID", "WZ1"));
			String uuid = Preferences.Get("WMReceiver GUID", "1");
			// "1" is the stored default meaning no receiver GUID has been saved yet, so the
			// collection is told to forget any GUID instead.
			if (uuid != "1")
			{
				wmc.SetWMRGuid(uuid);
			}
			else
			{
				wmc.ClearWMRGuid();
			}

			//Retrieve all the saved preference values and store in wmc
			//because some of the preferences are used by other classes
			String Uom = Preferences.Get("UOM", "MPH");
			wmc.SetUom(Uom);

			int maxspd;
			// A missing or unparseable value leaves maxspd at 0, which then flattens the speed and
			// crosswind chart ranges to zero height.
			Int32.TryParse(Preferences.Get("Max Wind Speed", "20"), out maxspd);

			int window;
			Int32.TryParse(Preferences.Get("Window Length", "15"), out window);
			wmc.SetMaxMinWindow(window);

			//Set the set point limits
			Int32.TryParse(Preferences.Get("Wind Dir Range", "90"), out wdirRange);

			//This is the filter applied to the incoming wind speed
			double filter;
			// Parsed with the invariant culture so a saved "0.25" still reads correctly on devices
			// whose locale uses a comma decimal separator.
			double.TryParse(Preferences.Get("Filter", "0.25"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out filter);
			wmc.SetFilter(filter);

			//Value for input data when its crazy is filtered to previous value
			double data_filter;
			double.TryParse(Preferences.Get("Data Filter", "1.00"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out data_filter);
			wmc.SetDataFilter(data_filter);

			//Chart step size
			int css;
			// An unparseable value gives a step size of 0.
			Int32.TryParse(Preferences.Get("Chart Step Size", "2"), out css);

            wd.SetStepSize(css);
            ws.SetStepSize(css);
            wa.SetStepSize(css);
            //Initialize meter colors
            string m1color = Preferences.Get("Meter1 Color", "Blue");
			string m2color = Preferences.Get("Meter2 Color", "Green");
			string m3color = Preferences.Get("Meter3 Color", "Red");

			SKColor sk = wmc.LookupSKColor(m1color);               
			wm[0].SetMeterColors(m1color, sk);

			SKColor sk1 = wmc.LookupSKColor(m2color);
			wm[1].SetMeterColors(m2color, sk1);

			SKColor sk2 = wmc.LookupSKColor(m3color);
			wm[2].SetMeterColors(m3color, sk2);

			//Configure the strip charts with data that WMPage holds
			//ie the units, meter colors, etc. This is done so the strip
			//chart class can be applied to other applications
			wd.title = "Wind Direction - Deg";
			wd.bg_clr = SKColors.WhiteSmoke;
			// The three charts must get the same colors the meters were given above, or chart
			// lines will not match their gauges.
			wd.line_clr[0] = sk;
			wd.line_clr[1] = sk1;
			wd.line_clr[2] = sk2;
			wd.nlines = 4;
			// The direction chart starts centred on 0 with +-90 degrees; the saved Wind Dir Range
			// is only applied when a BaseDir or DirRange message arrives.
			wd.ymin = -(90);
			wd.ymax = 90;
			wd.limit = 0;
			wd.type = 2;

			ws.title = "Wind Speed - " + wmc.GetUom();
			ws.bg_clr = SKColors.WhiteSmoke;
			ws.line_clr[0] = sk;
			ws.line_clr[1] = sk1;
			ws.line_clr[2] = sk2;
			ws.nlines = 4;
			ws.ymin = 0;
			ws.ymax = maxspd;
			// Limit line at half the maximum; e.g. maxspd 20 puts it at 10.
			ws.limit = maxspd/2;
			ws.type = 1;

		    wa.title = "Crosswind Value - " + wmc.GetUom();
			wa.bg_clr = SKColors.WhiteSmoke;
			wa.line_clr[0] = sk;
			wa.line_clr[1] = sk1;
			wa.line_clr[2] = sk2;
			// Fourth crosswind line is the average crosswind across meters, fed in slot 3 of the
			// value arrays.
			wa.line_clr[3] = SKColors.DarkGoldenrod;
			wa.nlines = 4;
			// Crosswind is signed, so the axis is symmetric: maxspd 20 gives -20..20.
			wa.ymin = -maxspd;
			wa.ymax = maxspd;
			wa.limit = 0;
			wa.type = 1;
			wa.ylbltype = 1;

			wi[0].maxspd = maxspd;
			wi[1].maxspd = maxspd;
			wi[2].maxspd = maxspd;

			//Getting the screen metrics
			DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
			var screenWidth = mainDisplayInfo.Width;
			var screenHeight = mainDisplayInfo.Height;
			var screenDensity = mainDisplayInfo.Density;
			double wdf = ConnectBtn.Margin.Left;
			// Splits the screen width, less ten margins, across three columns and converts pixels
			// to device-independent units. E.g. 1080 px wide, density 3, margin 5: (1080 - 150) /
			// 9 = about 103 units per column.
			double t = (screenWidth - (10 * wdf * screenDensity)) / (screenDensity * MAX_MTR);

			ConnectBtn.WidthRequest = t;
			HistBtn.WidthRequest = t;
            WDirIndctr1.WidthRequest = t;
            WDirIndctr2.WidthRequest = t;
            WDirIndctr3.WidthRequest = t;
            //The following ensures the dir indicator, which is a square, stays square as we size up or down
			WDirIndctr1.HeightRequest = t;
			WDirIndctr2.HeightRequest = t;
			WDirIndctr3.HeightRequest = t;
            // The status label spans all three meter columns.
            StsLbl.WidthRequest = t * MAX_MTR;
            bgbuttoncolor = ConnectBtn.BackgroundColor;
			//This is needed because the icons are not initialized correctly at the beginning
			//so we ensure we have a chance to do it for real-time sizing changes
			SizeChanged += OnSizeChanged;

            // BlueTooth sends these from a non-UI thread; the handlers marshal onto the main
            // thread before touching controls.
            MessagingCenter.Subscribe<BlueTooth, string>(this, "UpdStatusLbl", (sender, e) =>
            {
                UpdateStatusMsg(e);
            });

            MessagingCenter.Subscribe<BlueTooth, string>(this, "UpdConnectBtn", (sender, e) =>
            {
                UpdateConnectBtn(e);
            });

            MessagingCenter.Subscribe<SettingsPage, string>(this, "MaxWspd", (sender, e) =>
            {
                UpdateMaxWspd(e);
            });

            MessagingCenter.Subscribe<SettingsPage, string>(this, "BaseDir", (sender, e) =>
            {
                UpdateBaseDir(e);
            });

            MessagingCenter.Subscribe<SettingsPage, string>(this, "DirRange", (sender, e) =>
            {
                UpdateWindDirRange(e);
            });

			MessagingCenter.Subscribe<SettingsPage, string>(this, "ChartStepSize", (sender, e) =>
            {
                UpdateChartStepSize(e);
            });

            MessagingCenter.Subscribe<MeterDetails, string>(this, "MeterClr", (sender, e) =>
            {
                UpdateMeterClr(e);
            });

            MessagingCenter.Subscribe<MeterDetails, string>(this, "ChangeDisplayOrder", (sender, e) =>
			{
				UpdateDisplayOrder(e);
			});

			MessagingCenter.Subscribe<SettingsPage, string>(this, "UOM", (sender, e) =>
			{
				UpdateUOM(e);
			});

            //initiate scanning for WM when app opened
            EventArgs u = new EventArgs();
            // Starts a scan right away, passing ConnectBtn as sender because the handler casts the
            // sender to Button.
            ConnectBtn_Pressed(ConnectBtn, u);
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			//This flags the animation loop to go ahead and redraw the canvases
			pageIsActive = true;
			// Reset so that on iOS the first redraw is deferred to the next pass of the animation
			// loop.
			first_pass = false;
			//Because of a weird bug in ios, where the first time you draw a skcanvas,
			//its shrunk into the upper left hand corner of the screen, the redraw on iOS
			//is left to the first pass of the animation loop
			if (Device.RuntimePlatform != Device.iOS)
			{
				wd.Update();
				ws.Update();
				wa.Update();
				wi[0].Update();
				wi[1].Update();
				wi[2].Update();
			}
			//This should be done only once, at program entry
			if (animation_running == false)
			{
				// AnimationLoop never returns, so it must be started only once; the flag it sets
				// blocks later calls from OnAppearing.
				AnimationLoop();
			}

		}

		private void OnSizeChanged(object sender, EventArgs e)
        {
			// Clearing init makes each paint handler run Init again with the new canvas size
			// before drawing.
			wd.init = false;
			ws.init = false;
			wa.init = false;
			wi[0].init = false;
			wi[1].init = false;
			wi[2].init = false;
			wd.Update();
			ws.Update();
			wa.Update();
			//Getting the screen metrics
			DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
			var screenWidth = mainDisplayInfo.Width;
			var screenHeight = mainDisplayInfo.Height;
			var screenDensity = mainDisplayInfo.Density;
			double wdf = ConnectBtn.Margin.Left;
			double t = (screenWidth - (10 * wdf * screenDensity)) / (screenDensity * MAX_MTR);

			ConnectBtn.WidthRequest = t;
			HistBtn.WidthRequest = t;
			WDirIndctr1.WidthRequest = t;
			WDirIndctr2.WidthRequest = t;
			WDirIndctr3.WidthRequest = t;
			//The following ensures the dir indicator, which is a square, stays square as we size up or down
			WDirIndctr1.HeightRequest = t;
			WDirIndctr2.HeightRequest = t;
			WDirIndctr3.HeightRequest = t;

			StsLbl.WidthRequest = t * MAX_MTR;

		}

		async Task AnimationLoop()
        {
			animation_running = true;
            // Runs for the life of the page, ticking every 2 seconds whether the page is shown or
            // not.
            while (true)
            {
                if (pageIsActive)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                        if (first_pass == false)
                        {
                            await Task.Delay(TimeSpan.FromMilliseconds(200));
						    wd.Update();
                            ws.Update();
                            wa.Update();
                            wi[0].Update();
                            wi[1].Update();
                            wi[2].Update();
                            first_pass = true;
					    }
                    WDirIndctr1.InvalidateSurface();
                    WDirIndctr2.InvalidateSurface();
                    WDirIndctr3.InvalidateSurface();
                    WSpdChrt.InvalidateSurface();
                    WAppSpdChrt.InvalidateSurface();
                    WDirChrt.InvalidateSurface();
                }
				//While the page is not shown, the readings keep being fed
				//into the chart bitmaps
				else
				{
					double[] wsval = new double[wmc.GetMaxWindMeterCount()];
					// One extra slot for the average crosswind, matching the fourth crosswind
					// chart line.
					double[] appspdval = new double[wmc.GetMaxWindMeterCount()+1];
					double[] wdval = new double[wmc.GetMaxWindMeterCount()];
					bool[] mtronoff = new bool[wmc.GetMaxWindMeterCount()+1];
					for(int i=0; i<wmc.GetMaxWindMeterCount(); i++)
                    {
						wsval[i] = wm[i].GetFilteredWindSpeedDbl();
						appspdval[i] = wm[i].GetAppWindSpeedDbl();
						wdval[i] = wm[i].GetWindDir();
						mtronoff[i] = wm[i].Isactive;
					}
                    //Add in the avg crosswind
                    appspdval[3] = wmc.GetAvgXwindSpeed();
                    // The average line is always drawn, independent of which meters are active.
                    mtronoff[3] = true;
					wd.UpdateChartBitmap(wdval, mtronoff);
					ws.UpdateChartBitmap(wsval, mtronoff);
					wa.UpdateChartBitmap(appspdval, mtronoff);
				}
                DateTime currtime = DateTime.Now;
                DateTime wmtime;
                for (int i = 0; i < wmc.GetMaxWindMeterCount(); i++)
                {
                    wmtime = wm[i].GetUpdTime();
					//Trap for inactive meters
					if ((currtime - wmtime > TimeSpan.FromMinutes(1)) && (wm[i].Status == true))
					{
						wm[i].Status = false;
						StsLbl.Text = "Meter " + wm[i].GetMeterID() + " not updating";
					}
                }

				// Called every tick, visible or not, so the bracket history keeps its 2 second
				// cadence.
				wmc.SaveAvgBracketHistory();
				await Task.Delay(TimeSpan.FromSeconds(2));
				slblcnt++;
				if(slblcnt > 10)
                {
					slblcnt = 0;
					StsLbl.Text = " ";
				}
			}
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			pageIsActive = false;
		}

		private void WSpdChrt_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			SKCanvas canvas = e.Surface.Canvas;
			int maxMeter = wmc.GetMaxWindMeterCount();
			double[] val = new double[maxMeter];
			// Arrays are always sized to the full meter count; the chart expects the same length
			// on every call, with inactive meters flagged off rather than omitted.
			bool[] mtronoff = new bool[maxMeter];
			//While it would be more efficient to only fill up the arrays
			//with the # of meters that we are showing, it turns out the
			//way the canvas init routine is set up, we want to resend the
			//same data arrays as we had always done, we we loop over the maxMeter amount
			for (int i = 0; i < maxMeter; i++)
			{
				val[i] = wm[i].GetFilteredWindSpeedDbl();
				mtronoff[i] = wm[i].Isactive;
			}

			// Init must precede the first draw so the chart learns the canvas size from e.Info.
			if(ws.init == false)
            {
			    ws.Init(canvas, e.Info);
				ws.UpdateChart(canvas, val, mtronoff);
			}
			else
            {
				ws.UpdateChart(canvas, val, mtronoff);
            }
		}

		private void WAppSpdChrt_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			SKCanvas canvas = e.Surface.Canvas;

            //Add in the avg crosswind speed, so +1 for the strip chart for
            //crosswind speeds and +1 for the mtronoff one
            int maxMeter = wmc.GetMaxWindMeterCount() + 1;
			double[] val = new double[maxMeter];
			bool[] mtronoff = new bool[maxMeter];
            for (int i = 0; i < wmc.GetMaxWindMeterCount(); i++)
            {
                val[i] = wm[i].GetAppWindSpeedDbl();
                mtronoff[i] = wm[i].Isactive;
            }
            val[3] = wmc.GetAvgXwindSpeed();
            mtronoff[3] = true;

            if (wa.init == false)
			{
				wa.Init(canvas, e.Info);
                wa.UpdateChart(canvas, val, mtronoff);
			}
			else
			{
                wa.UpdateChart(canvas, val, mtronoff);
            }
		}

		private void WDirChrt_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			SKCanvas canvas = e.Surface.Canvas;
			//We have to loop over MAX_MTRS because we dont know how many will
			//get turned on at some later time.
			int maxMeter = wmc.GetMaxWindMeterCount();
			double[] val = new double[maxMeter];
			bool[] mtronoff = new bool[maxMeter];
			for (int i = 0; i < maxMeter; i++)
			{
				val[i] = wm[i].GetWindDir();
				mtronoff[i] = wm[i].Isactive;
			}

			if (wd.init == false)
			{
				wd.Init(canvas, e.Info);
				wd.UpdateChart(canvas, val, mtronoff);
			}
			else
			{
				wd.UpdateChart(canvas, val, mtronoff);
			}
		}

		private void WDirIndctr1_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			SKCanvas canvas = e.Surface.Canvas;

			SKRectI bnd = canvas.DeviceClipBounds;
			if (wi[0].init == false)
			{
				wi[0].Init(bnd.Right, bnd.Bottom);
				// Meter 1 is drawn as always active, unlike meters 2 and 3, which follow Isactive.
				wi[0].DrawBackground(canvas, true);
			}

			Mtr1Name.Text = "Meter " + wm[0].GetMeterID();

			wi[0].UpdateIndicator(canvas, wm[0].GetWindDir(), wm[0].GetFilteredWindSpeedDbl(), wm[0].GetAppWindSpeedDbl(), wm[0].GetMeterSKColor(), true, wm[0].Status);

		}

		private void WDirIndctr2_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			SKCanvas canvas = e.Surface.Canvas;

			SKRectI bnd = canvas.DeviceClipBounds;
			if (wi[1].init == false)
			{
				wi[1].Init(bnd.Right, bnd.Bottom);
				wi[1].DrawBackground(canvas, wm[1].Isactive);
				// Meters 2 and 3 are drawn here right after init and then again below, so the
				// first paint draws the indicator twice.
				wi[1].UpdateIndicator(canvas, wm[1].GetWindDir(), wm[1].GetFilteredWindSpeedDbl(), wm[1].GetAppWindSpeedDbl(), wm[1].GetMeterSKColor(), wm[1].Isactive, wm[1].Status);
			}
			Mtr2Name.Text = "Meter " + wm[1].GetMeterID();
			wi[1].UpdateIndicator(canvas, wm[1].GetWindDir(), wm[1].GetFilteredWindSpeedDbl(), wm[1].GetAppWindSpeedDbl(), wm[1].GetMeterSKColor(), wm[1].Isactive, wm[1].Status);

		}

		private void WDirIndctr3_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			SKCanvas canvas = e.Surface.Canvas;

			SKRectI bnd = canvas.DeviceClipBounds;
			if (wi[2].init == false)
			{
				wi[2].Init(bnd.Right, bnd.Bottom);
				wi[2].DrawBackground(canvas, wm[2].Isactive);
				wi[2].UpdateIndicator(canvas, wm[2].GetWindDir(), wm[2].GetFilteredWindSpeedDbl(), wm[2].GetAppWindSpeedDbl(), wm[2].GetMeterSKColor(), wm[2].Isactive, wm[2].Status);
			}
			Mtr3Name.Text = "Meter " + wm[2].GetMeterID();
			wi[2].UpdateIndicator(canvas, wm[2].GetWindDir(), wm[2].GetFilteredWindSpeedDbl(), wm[2].GetAppWindSpeedDbl(), wm[2].GetMeterSKColor(), wm[2].Isactive, wm[2].Status);
		}

		private void PlotDirBtn_Pressed(object sender, EventArgs e)
        {
			//Retired
        }

        /// <summary>
        /// Sender must be a Button; the constructor calls this directly with ConnectBtn for that
        /// reason.
        /// </summary>
        private async void ConnectBtn_Pressed(object sender, EventArgs e)
        {
	        Button btn = sender as Button;
	        btn.Text = "Scanning";
            SetConnectBtnColor(btn.Text);
			// Check for a permission
            if (!await PermissionsGrantedAsync())
            {
				await DisplayAlert("Permission required", "Application needs location permission", "OK");
		        return;
            }
			bt.ConnectBT(true);
	    }

        private async Task<bool> PermissionsGrantedAsync()
        {
            // Check for a permission
	        var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
	        if (status == PermissionStatus.Granted)
		        return true;

	        // Prompt the user to grant the permission
	        var ret = await Permissions.RequestAsync<Permissions.LocationAlways>();
	        if (ret == PermissionStatus.Granted)
		        return true;
	        
	        return false;
        }

        void UpdateStatusMsg( string s )
        {
	        //This is a special service needed to update status because the
	        //BT call this from a different thread and since its Android's BT
	        //classes that makes the call, we have to caste it.
	        MainThread.BeginInvokeOnMainThread(() =>
	        {
				StsLbl.Text = s;
				// Resets the blanking counter so a fresh message stays up for the full interval.
				slblcnt = 0;
            });
        }

        void UpdateConnectBtn( string s )
        {
	        //This is a special service needed to update status because the
	        //BT call this from a different thread and since its Android's BT
	        //classes that makes the call, we have to caste it.
	        MainThread.BeginInvokeOnMainThread(() =>
	        {
		        ConnectBtn.Text = s;
                SetConnectBtnColor(s);
	        });
        }
	    void UpdateMaxWspd(string s)
	    {
	        MainThread.BeginInvokeOnMainThread(() =>
            {
                int mw;
				Int32.TryParse(s, out mw);
				//Update the WM Speed chart parameters
				ws.Rescale(0, mw);
				wa.Rescale(-mw, mw);
                // Direction range is unchanged; the chart is rescaled only to be redrawn.
                wd.Rescale(wd.ymin, wd.ymax);
                //Update the indicator class with new max spd
                wi[0].maxspd = mw;	//This sets the maxspd in each indicator class
                wi[1].maxspd = mw;
                wi[2].maxspd = mw;

            });
	    }
	    void UpdateBaseDir(String s)
	    {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                int d;
                Int32.TryParse(s, out d);
                //Update the Wind Dir Strip chart basedir and ymin,ymax
                wd.limit = d;
                wd.ymin = d - wdirRange;
                wd.ymax = d + wdirRange;
                // Wraps past north: base 300 with range 90 gives ymax 390, stored as 30. Only ymax
                // wraps, so ymin can go negative, e.g. base 30 gives ymin -60.
                if (wd.ymax > 360)
                {
                    wd.ymax = wd.ymax - 360;
                }
                wd.Rescale(wd.ymin, wd.ymax);

                ws.Rescale(0, ws.ymax);
                wa.Rescale(wa.ymin, wa.ymax);
            });
        }

		void UpdateWindDirRange(String s)
        {
			MainThread.BeginInvokeOnMainThread(() =>
			{
				int w;
				Int32.TryParse(s, out w);
				wdirRange = w;
                //Resize the Wind Direction Strip Chart
                //The limits are center +- range
                //Include rollover logic 
                //and update the limits
                wd.ymin = wd.limit - w;
                wd.ymax = wd.limit + w;
                // Same wrap as in UpdateBaseDir, measured from the current base in wd.limit.
                if (wd.ymax > 360)
                {
                    wd.ymax = wd.ymax - 360;
                }

                wd.Rescale(wd.ymin, wd.ymax);

                ws.Rescale(0, ws.ymax);
                wa.Rescale(wa.ymin, wa.ymax);
            });
        }

		void UpdateChartStepSize(String css)
        {
	        MainThread.BeginInvokeOnMainThread(() =>
	        {
		        int c;
		        Int32.TryParse(css, out c);
                wd.SetStepSize(c);
                ws.SetStepSize(c);
                wa.SetStepSize(c);
            });
		}

        //This routine is called when the user updates the color - we then need to copy the selected color over to the chart array.
        //The window indicators and the wm speed descriptors are taken care of elsewhere.
        //The charts of speed and direction have to be copied over here

        //The arguments passed through in the anonymous function is actually discarded, because the WMC passes the arguments to the call
        void UpdateMeterClr( String c )
        {
	        // Only slots 0..2 are copied; the crosswind average color in wa slot 3 is left as set
	        // at start-up.
	        MainThread.BeginInvokeOnMainThread(() =>
	        {
                wd.line_clr[0] = wm[0].GetMeterSKColor();
                wd.line_clr[1] = wm[1].GetMeterSKColor();
                wd.line_clr[2] = wm[2].GetMeterSKColor();

                ws.line_clr[0] = wm[0].GetMeterSKColor();
                ws.line_clr[1] = wm[1].GetMeterSKColor();
                ws.line_clr[2] = wm[2].GetMeterSKColor();

                wa.line_clr[0] = wm[0].GetMeterSKColor();
                wa.line_clr[1] = wm[1].GetMeterSKColor();
                wa.line_clr[2] = wm[2].GetMeterSKColor();
            }
	        );
        }

        //This routine updates the three meter labels and indicators with a new display order

        //The arguments passed through in the anonymous function is actually discarded, because the WMC passes the arguments to the call
        void UpdateDisplayOrder( String m )
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // dorder holds a shared reference from the collection, so this reads whatever
                // order MeterDetails has already stored; the message text itself is not used.
                for (int i = 0; i < MAX_MTR; i++)
                {
                    switch (dorder[i])
                    {
                        case 1:
                            Grid.SetColumn(Mtr1Name, i);
                            Grid.SetColumn(WDirIndctr1, i);
                            break;
                        case 2:
                            Grid.SetColumn(Mtr2Name, i);
                            Grid.SetColumn(WDirIndctr2, i);
                            break;
                        case 3:
                            Grid.SetColumn(Mtr3Name, i);
                            Grid.SetColumn(WDirIndctr3, i);
                            break;
                    }
                }

            });
        }

        void UpdateUOM(String u)
		{
			// Only titles change; the speed values and axis limits are not converted to the new
			// unit here.
			ws.title = "Wind Speed - " + wmc.GetUom();
			wa.title = "Crosswind Value - " + wmc.GetUom();

		}

        void SetConnectBtnColor(String s)
        {
            // Matches the exact texts sent by BlueTooth and set locally; any other text restores
            // the button's original color.
            if (s == "Connected")
            {
                ConnectBtn.BackgroundColor = Color.DarkGreen;
            }
            else if (s == "Scanning")
            {
                ConnectBtn.BackgroundColor = Color.Orange;
            }
            else if (s == "Disconnected")
            {
                ConnectBtn.BackgroundColor = Color.DarkOrange;
            }
            else
            {
                ConnectBtn.BackgroundColor = bgbuttoncolor;
            }
        }

        async void Mtr1_Tapped(System.Object sender, EventArgs args)
        {
            await Shell.Current.GoToAsync("meterdetails");
        }

        async void Mtr2_Tapped(System.Object sender, EventArgs args)
        {
            await Shell.Current.GoToAsync("meterdetails");
        }

        async void Mtr3_Tapped(System.Object sender, EventArgs args)
        {
            await Shell.Current.GoToAsync("meterdetails");
        }

		//Exports the meters' history data to a file

		private async void HistBtn_Pressed(System.Object sender, EventArgs e)
		{
            //Retrieve a path to write to
			string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

            // Append the file name to it.
            histFileName = System.IO.Path.Combine(folderPath, "WM History.csv");

            //Export M1 but 0 the clear history
            if (wm[0].CurrHistIndx >= 0)
            {
                wm[0].ExportHistory(histFileName, false);
            }
            if (wm[1].CurrHistIndx >= 0)
            {
                wm[1].ExportHistory(histFileName, true);
            }
            if (wm[2].CurrHistIndx >= 0)
            {
                wm[2].ExportHistory(histFileName, true);
            }

            //First check for permission. The export is still attempted
            //when the permission is refused.
            if (await CheckPermission() == false)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                      "Export Data",
                      "You didn't give permission. If you wish to give permission, please agree to the permission",
                      "OK");
            }
            // Created once on first export and reused after.
            if (exportInfo == null)
                exportInfo = new ExportData();
            if (exportInfo.CreateExportFile(histFileName, "WM History"))
            {
                UpdateStatusMsg("Data Exported");
            }
            else
            {
                UpdateStatusMsg("Data Export Failed");
            }
		}

        private async Task<bool> CheckPermission()
        {
            // Platforms that report no permission need skip the storage checks entirely.
            if (!DependencyService.Get<IExport>().IsPermissionNeeded())
            {
                return true;
            }

            var hasPermission =
                await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

            if (hasPermission == PermissionStatus.Granted)
            {
                return true;
            }
            // Explain why the permission is needed
            if (Permissions.ShouldShowRationale<Permissions.StorageWrite>())
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                    "Export Data",
                     "Without this permission, we can't export the file",
                     "OK");
            }

            var response = await Permissions.RequestAsync<Permissions.StorageWrite>();
            if (response == PermissionStatus.Granted)
            {
                return true;
            }
            return false;
        }
	}
}
