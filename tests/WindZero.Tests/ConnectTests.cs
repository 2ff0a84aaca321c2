using System.IO;
using System.Linq;
using Xunit;

namespace WindZero.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ConnectsByName_SavesTheId_AndConnectsByIdAtTheNextStart()
        {
            using (var phone = new Phone().WithReceiver(Phone.Repeat(50, Phone.Binary(7, 90, 1000))))
            {
                string first = phone.Run("wait 3", "show");
                Assert.Equal("[Connected]", Phone.Screen(first)["ConnectBtn"]);
                Assert.Equal("Meter 7", Phone.Screen(first)["Mtr1Name"]);
                string id = phone.Preference("WMReceiver GUID");
                Assert.NotEqual("1", id);

                string second = phone.Run("wait 3", "show");
                Assert.Equal("[Connected]", Phone.Screen(second)["ConnectBtn"]);
                Assert.Equal("Meter 7", Phone.Screen(second)["Mtr1Name"]);
                Assert.DoesNotContain("ALERT", second);
            }
        }

        [Fact]
        public void ConnectTappedWhileConnected_SaysAlreadyConnected_AndReadingsAreCountedOnce()
        {
            // Speeds 2000+i make every frame a distinct reading (20.00, 20.01 and on, by the
            // scaling the export tests show), so any repeated line in the history means one
            // reading was stored twice.
            using (var phone = new Phone().WithReceiver(Enumerable.Range(0, 30).Select(i => Phone.Binary(21, 90, 2000 + i)).ToArray()))
            {
                string output = phone.Run("wait 1", "tap ConnectBtn", "answer OK", "wait 3", "tap HistBtn");

                Assert.Contains("ALERT Connect Error: Already Connected [OK]", output);
                string[] lines = File.ReadAllLines(Path.Combine(phone.Documents, "WM History.csv"));
                Assert.True(lines.Length > 10);
                Assert.Equal(lines.Length, lines.Distinct().Count());
            }
        }

        [Fact]
        public void SavedIdWithoutReceiver_AlertsCouldNotConnect_AndResetFallsBackToTheName()
        {
            using (var phone = new Phone().WithReceiver(Phone.Binary(7, 90, 1000)))
            {
                phone.Run("wait 1");
                phone.Settings.Remove("BLE_RECEIVER");

                // The Reset answer is queued ahead for the could-not-connect alert; index 0 reads
                // the first show, taken before the tap, and the tap's search by name then finds
                // nothing.
                string output = phone.Run("answer Reset", "show", "tap ConnectBtn", "show");

                Assert.Contains("ALERT Connect Error: Could not connect to receiver by ID, Is the receiver on? [Reset|Continue]", output);
                Assert.Equal("[Connect]", Phone.Screen(output, 0)["ConnectBtn"]);
                Assert.Contains("ALERT Connect Error, : WZ1 not found [OK]", output);
            }
        }

        [Fact]
        public void RefusedLocationPermission_AlertsAndDoesNotScan()
        {
            using (var phone = new Phone().WithReceiver(Phone.Binary(7, 90, 1000)))
            {
                phone.Settings["PERMISSIONS_REFUSED"] = "LocationAlways";

                string output = phone.Run("wait 1", "show");

                Assert.Contains("ALERT Permission required: Application needs location permission [OK]", output);
                Assert.Equal("[Scanning]", Phone.Screen(output)["ConnectBtn"]);
            }
        }
    }
}
