/*
 * Drives the Meter Details tab and checks that its edits reach other screens and the saved
 * preferences. A meter colour shows in the Wind Meters chart and indicator, Next swaps the order,
 * and a direction offset is added to the shown direction. The weight factor scales the Wind Value
 * drift, and the Active Meters dialog shows, hides, cancels and resets. Each test feeds a fake
 * receiver's frames, types touches and reads the printed "show" blocks by their position.
 */
using System.Globalization;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace WindZero.Tests
{
    public class MeterDetailsTests
    {
        [Fact]
        public void Colour_Order_AndOffset_ReachTheWindMetersPage()
        {
            // Repeat(100, a, b) interleaves the two meters' frames, 200 lines in all, so both
            // meters are seen in the first wait and keep updating for the whole run.
            string[] frames = Phone.Repeat(100, Phone.Binary(7, 90, 1000), Phone.Binary(8, 80, 800));
            using (var phone = new Phone().WithReceiver(frames))
            {
                string output = phone.Run("wait 1", "tab Meter Details", "pick MtrColorPicker1 Gold", "tap NextBtn1", "type DirOffset1 10",
                    "wait 2.5", "show", "tab Wind Meters", "wait 2.5", "show");

                var details = Phone.Screen(output, 0);
                // Direction 90 plus the typed offset 10 gives 100, and after Next the first order
                // slot holds meter 8 and the second meter 7.
                Assert.Equal(new[] { "Gold", "100", "8", "7" }, new[] { details["ClrBox1"], details["MtrDir1"], details["Order1"], details["Order2"] });
                Assert.Equal("Gold", phone.Preference("Meter1 Color"));
                Assert.True(phone.Pixels("WSpdChrt", SKColors.Gold) > 0);
                Assert.True(phone.Pixels("WDirIndctr1", SKColors.Gold) > 0);
                // The test relies on the keys coming back in printed order, so a control's index
                // is its place on Wind Meters; meter 2's controls print first after Next.
                var columns = Phone.Screen(output, 1).Keys.ToList();
                Assert.True(columns.IndexOf("Mtr2Name") < columns.IndexOf("Mtr1Name"));
                Assert.True(columns.IndexOf("WDirIndctr2") < columns.IndexOf("WDirIndctr1"));
            }
        }

        [Fact]
        public void AWeightFactor_ScalesTheAveragesThatTheDriftUses()
        {
            using (var phone = new Phone().WithReceiver(Phone.Repeat(300, Phone.Binary(7, 90, 1000))))
            {
                string output = phone.Run("wait 1", "tab Wind Value", "wait 2.5", "show",
                    "tab Meter Details", "type WeightFactor1 0.5", "tab Wind Value", "wait 2.5", "show");

                double full = double.Parse(Phone.Screen(output, 0)["AvgFilDrift"], CultureInfo.InvariantCulture);
                double half = double.Parse(Phone.Screen(output, 1)["AvgFilDrift"], CultureInfo.InvariantCulture);
                // Half the wind speed takes about half the wind's share off the drift (spin drift stays).
                Assert.True(half < full - 1);
            }
        }

        [Fact]
        public void ActiveMeters_ShowHideSave_Cancel_AndReset()
        {
            string[] frames = Phone.Repeat(5, Phone.Binary(7, 90, 1000), Phone.Binary(8, 90, 1000), Phone.Binary(9, 90, 1000));
            using (var phone = new Phone().WithReceiver(frames))
            {
                string output = phone.Run("wait 2.5", "tab Meter Details", "tap ActiveMetersBtn", "show", "tap Show2", "tap Save", "show",
                    "tap ActiveMetersBtn", "tap Show1", "tap Cancel", "show", "tap ActiveMetersBtn", "tap Reset", "show");

                var active = Phone.Screen(output, 0);
                Assert.Equal(new[] { "7", "[Show]", "8", "[Show]", "9", "[Show]" }, new[] { active["Id1"], active["Show1"], active["Id2"], active["Show2"], active["Id3"], active["Show3"] });
                // Meters(n) reads the three name boxes of the n-th show. After Save hides meter 8
                // the slots close up to 7, 9 and an empty third, Cancel leaves that unchanged, and
                // Reset empties all three.
                string[] Meters(int n) => new[] { "MtrName1", "MtrName2", "MtrName3" }.Select(name => Phone.Screen(output, n)[name]).ToArray();
                Assert.Equal(new[] { "7", "9", "" }, Meters(1));
                Assert.Equal(new[] { "7", "9", "" }, Meters(2));
                Assert.Equal(new[] { "", "", "" }, Meters(3));
            }
        }
    }
}
