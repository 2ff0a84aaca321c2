/*
 * Checks the Settings tab: typed and picked values are saved and shown again in the next run, and
 * a new maximum wind speed redraws the Wind Meters chart at once. An edited receiver id that is
 * not confirmed prompts on leaving; Keep saves it and Discard leaves no preference.
 */
using Xunit;

namespace WindZero.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Settings_AreSaved_AndReadAgainAtTheNextStart()
        {
            using (var phone = new Phone())
            {
                phone.Run("answer OK", "tab Settings", "type RcvrName WMR1", "type MaxWindSpeed 30", "pick DirRange 45", "pick Filter 0.50",
                    "pick DataFilter 0.10", "pick StepSize 5", "pick Units M/S", "tab Wind Meters", "tab Settings");
                string output = phone.Run("answer OK", "tab Settings", "show");

                // The next run scans for the saved name WMR1, so the connect alert names it
                // instead of the default WZ1.
                Assert.Contains("ALERT Connect Error, : WMR1 not found [OK]", output);
                var screen = Phone.Screen(output);
                Assert.Equal(new[] { "WMR1", "30", "45", "0.50", "0.10", "5", "M/S" },
                    new[] { screen["RcvrName"], screen["MaxWindSpeed"], screen["DirRange"], screen["Filter"], screen["DataFilter"], screen["StepSize"], screen["Units"] });
            }
        }

        [Fact]
        public void ANewMaxWindSpeed_RescalesTheWindMetersCharts()
        {
            using (var phone = new Phone())
            {
                phone.Run("answer OK", "wait 2.5", "tab Settings", "type MaxWindSpeed 30", "tab Wind Meters", "wait 2.5");
                // The left 60 pixel columns drawn right after the change must match what a fresh
                // run draws from the saved 30, so the new scale applies without a restart.
                var rescaled = phone.LeftColumns("WAppSpdChrt", 60);
                phone.Run("answer OK", "wait 2.5");

                Assert.Equal("30", phone.Preference("Max Wind Speed"));
                Assert.Equal(phone.LeftColumns("WAppSpdChrt", 60), rescaled);
            }
        }

        [Fact]
        public void AnUnconfirmedReceiverId_IsKeptOrDiscardedOnLeaving()
        {
            using (var phone = new Phone())
            {
                string output = phone.Run("answer OK", "tab Settings", "edit RcvrName ABC", "tab Wind Meters", "answer Discard");
                Assert.Contains("ALERT Settings: Receiver name changed [Keep|Discard]", output);
                Assert.Null(phone.Preference("WMReceiver ID"));

                phone.Run("answer OK", "tab Settings", "edit RcvrName XYZ", "tab Wind Meters", "answer Keep");
                Assert.Equal("XYZ", phone.Preference("WMReceiver ID"));
            }
        }
    }
}
