/*
 * Checks the first screen: Wind Meters is listed first and bracketed, and a scan starts at once
 * and fails with an alert when no receiver is set. Tapping a meter indicator opens Meter Details,
 * and back returns.
 */
using Xunit;

namespace WindZero.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ShowsTheShellWithWindMetersFirst_AndScansAtOnce()
        {
            using (var phone = new Phone())
            {
                string output = phone.Run("show", "answer OK", "show");

                Assert.Contains("TABS [Wind Meters] | Wind Value | Profiles | Targets | Meter Details | Settings | Target Details", output);
                // Before the alert is answered the button reads Scanning; after OK it reads
                // Connect.
                Assert.Equal("[Scanning]", Phone.Screen(output, 0)["ConnectBtn"]);
                Assert.Contains("ALERT Connect Error, : WZ1 not found [OK]", output);
                Assert.Equal("[Connect]", Phone.Screen(output)["ConnectBtn"]);
            }
        }

        [Fact]
        public void TappingAMeterIndicator_OpensMeterDetails_AndBackReturns()
        {
            using (var phone = new Phone())
            {
                string output = phone.Run("answer OK", "tap WDirIndctr2", "show", "back", "show");

                Assert.Contains("ActiveMetersBtn", Phone.Screen(output, 0).Keys);
                Assert.Contains("ConnectBtn", Phone.Screen(output, 1).Keys);
            }
        }
    }
}
