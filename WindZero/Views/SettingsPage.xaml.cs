/*
 * Settings screen that loads saved preferences into its controls when it is built, then pushes
 * each change the user makes back out. A change is saved to Xamarin.Essentials Preferences, passed
 * to the shared WindMeterCollection, and/or broadcast through MessagingCenter to any subscribers.
 * The receiver name is saved when its entry is completed, or after a Keep/Discard prompt if it was
 * edited but not completed before the page disappears. The pageIsActive flag, set in OnAppearing
 * and cleared in OnDisappearing, controls a two-second loop.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using WindZero.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;


namespace WindZero.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{
		WindMeter [] wm;
		WindMeterCollection wmc = new WindMeterCollection();
		bool pageIsActive;

		public SettingsPage()
		{
			this.InitializeComponent();

			wm = wmc.GetWindMeterCollection();

			RcvrName.Text = wmc.GetWMRName();

			Units.SelectedItem = wmc.GetUom();

			// The preference is stored as a string, so the default is the string "20" too.
			MaxWindSpeed.Value = Xamarin.Essentials.Preferences.Get("Max Wind Speed", "20");

			DirRange.SelectedItem = Xamarin.Essentials.Preferences.Get("Wind Dir Range", "90");

			Filter.SelectedItem = Xamarin.Essentials.Preferences.Get("Filter", "0.25");

			DataFilter.SelectedItem = Xamarin.Essentials.Preferences.Get("Data Filter", "1.00");

			StepSize.SelectedItem = Xamarin.Essentials.Preferences.Get("Chart Step Size", "2");

			// BaseDir is not restored from preferences; it always starts at "0", and its handler
			// only broadcasts the value.
			BaseDir.SelectedItem = "0";
		}
		
		protected override void OnAppearing()
		{
			base.OnAppearing();

			pageIsActive = true;
			// Not awaited; the loop keeps running until pageIsActive turns false, which it checks
			// at most every two seconds.
			AnimationLoop();
		}

		async Task AnimationLoop()
		{
			while (pageIsActive)
			{
				await Task.Delay(TimeSpan.FromSeconds(2));
			}
		}

		protected override async void OnDisappearing()
		{
			// A mismatch here means the entry was edited without firing Completed, because that
			// handler already stores the name.
			if (RcvrName.Text != wmc.GetWMRName())
			{
				if (await Application.Current.MainPage.DisplayAlert("Settings", "Receiver name changed", "Keep", "Discard"))
				{
					wmc.SetWMRName(RcvrName.Text);
					// Clearing the collection's GUID and overwriting the stored GUID with "1"
					// keeps the old receiver's GUID from staying paired with the new name.
					wmc.ClearWMRGuid();
					
					Xamarin.Essentials.Preferences.Set("WMReceiver ID", RcvrName.Text);
					Xamarin.Essentials.Preferences.Set("WMReceiver GUID", "1");
				}
			}
			// When the alert is shown, these two steps run only after the user answers, since they
			// follow the await.
			base.OnDisappearing();
			pageIsActive = false;
		}

		private void RcvrName_Completed(object sender, EventArgs e)
		{
			var entry = sender as Entry;
			
			entry.Text = entry.Text.Trim();
			wmc.SetWMRName(entry.Text);

			Xamarin.Essentials.Preferences.Set("WMReceiver ID", entry.Text);
			Xamarin.Essentials.Preferences.Set("WMReceiver GUID", "1");
			
			wmc.ClearWMRGuid();
		}

		void MaxWindSpeed_ValueChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
		{
			var stringValue = e.Value.ToString();

            Xamarin.Essentials.Preferences.Set("Max Wind Speed", stringValue);
			MessagingCenter.Send(this, "MaxWspd", stringValue);
        }

		void BaseDir_SelectedIndexChanged(object sender, EventArgs e)
		{
			var picker = (Picker)sender;
			// An index of -1 means nothing is selected and SelectedItem would be null, so the
			// handler returns early.
			if (picker.SelectedIndex == -1)
				return;

			var str = picker.SelectedItem.ToString();
			MessagingCenter.Send(this, "BaseDir", str);
		}

		void DirRange_SelectedIndexChanged(object sender, EventArgs e)
		{
			var picker = (Picker)sender;
			if (picker.SelectedIndex == -1)
				return;

			var str = picker.SelectedItem.ToString();
			MessagingCenter.Send(this, "DirRange", str);
			Xamarin.Essentials.Preferences.Set("Wind Dir Range", str);
		}

		void Filter_SelectedIndexChanged(object sender, EventArgs e)
		{
			var picker = (Picker)sender;
			if (picker.SelectedIndex == -1)
				return;

			var str = picker.SelectedItem.ToString();
			double rval;
			// With the invariant culture, "0.25" parses regardless of device locale. If parsing
			// fails, rval stays 0 and 0 is applied, while the raw string is still saved.
			double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out rval);

			wmc.SetFilter(rval);
			Xamarin.Essentials.Preferences.Set("Filter", str);
		}

		void StepSize_SelectedIndexChanged(object sender, EventArgs e)
		{
			var picker = (Picker)sender;
			if (picker.SelectedIndex == -1)
				return;

			var str = picker.SelectedItem.ToString();
			// The message name "ChartStepSize" differs from the preference key "Chart Step Size".
			MessagingCenter.Send(this, "ChartStepSize", str);
			Xamarin.Essentials.Preferences.Set("Chart Step Size", str);
		}

		void DataFilter_SelectedIndexChanged(object sender, EventArgs e)
		{
			var picker = (Picker)sender;
			if (picker.SelectedIndex == -1)
				return;

			var str = picker.SelectedItem.ToString();
			double rval;
			double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out rval);

			wmc.SetDataFilter(rval);
			Xamarin.Essentials.Preferences.Set("Data Filter", str);
		}

		void Units_SelectedIndexChanged(object sender, EventArgs e)
		{
			var picker = (Picker)sender;
			if (picker.SelectedIndex == -1)
				return;

			var str = picker.SelectedItem.ToString();

			wmc.SetUom(str);
			MessagingCenter.Send(this, "UOM", str);
			Xamarin.Essentials.Preferences.Set("UOM", str);
		}
	}
}
