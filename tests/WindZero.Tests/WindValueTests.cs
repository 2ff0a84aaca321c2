/*
 * Checks the Wind Value tab against steady fake wind: drift with its min and max, drop and
 * velocity at range, and MIL conversion. It also covers target values copied into the profile,
 * directions averaged across north, wind zones using one meter, and the saved bracket window.
 * Several tests show a screen, change one input and show again, comparing the two blocks.
 */
using System.Globalization;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace WindZero.Tests
{
    public class WindValueTests
    {
        /// <summary>
        /// The invariant culture parses the dot decimals the screen prints, whatever culture the
        /// test machine uses.
        /// </summary>
        static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        [Fact]
        public void WindValue_ShowsDriftMinMaxElevationAndVelocity()
        {
            // A steady 10 mph crosswind, then 20 mph.
            string[] frames = Phone.Repeat(40, Phone.Binary(7, 90, 1000)).Concat(Phone.Repeat(200, Phone.Binary(7, 90, 2000))).ToArray();
            using (var phone = new Phone().WithReceiver(frames))
            {
                // Speed goes from 10 to 20 after 40 notifications, so the drift within the window
                // takes two values and min stays below max.
                string output = phone.Run("wait 1.5", "tab Wind Value", "wait 7", "show");

                var screen = Phone.Screen(output);
                double drift = Number(screen["AvgFilDrift"]);
                Assert.True(drift > 0);
                Assert.True(Number(screen["MinAppSpd"]) < Number(screen["MaxAppSpd"]));
                Assert.InRange(drift, Number(screen["MinAppSpd"]), Number(screen["MaxAppSpd"]));
                Assert.True(Number(screen["Drop"]) > 0);
                Assert.True(Number(screen["Velocity"]) > 0);
                Assert.Equal("1000", screen["Range"]);
                Assert.True(phone.Pixels("HoldsChrt", SKColors.WhiteSmoke) > 0);
            }
        }

        [Fact]
        public void MinAndMaxMarks_AreErasedOnceMinAndMaxAreEqual()
        {
            using (var phone = new Phone().WithReceiver(Phone.Repeat(300, Phone.Binary(7, 90, 1000))))
            {
                // Min is the 0 saved before the tab's first drift, so the marks are drawn.
                phone.Run("wait 1", "tab Wind Value", "wait 4.5");
                // SteelBlue pixels are counted while the marks are drawn, for comparison once they
                // are erased.
                int marked = phone.Pixels("HoldsChrt", SKColors.SteelBlue);
                // After the 15 s window only the steady drift is left.
                var screen = Phone.Screen(phone.Run("wait 1", "tab Wind Value", "wait 20", "show"));

                // Equal min and max are what erases the marks, so fewer SteelBlue pixels must
                // remain.
                Assert.Equal(screen["MinAppSpd"], screen["MaxAppSpd"]);
                Assert.True(phone.Pixels("HoldsChrt", SKColors.SteelBlue) < marked, marked.ToString());
            }
        }

        [Fact]
        public void MilsAreMoaOver3Point44_AndAShorterRangeDropsLessAtHigherVelocity()
        {
            using (var phone = new Phone().WithReceiver(Phone.Repeat(300, Phone.Binary(7, 90, 1000))))
            {
                string output = phone.Run("wait 1", "tab Wind Value", "wait 2.5", "show",
                    "pick DriftUnits MIL", "wait 2", "show", "pick DriftUnits MOA", "type Range 500", "wait 2", "show");

                var moa = Phone.Screen(output, 0);
                var mil = Phone.Screen(output, 1);
                var near = Phone.Screen(output, 2);
                Assert.Equal("MIL", mil["Units"]);
                // The MIL drift must equal the MOA drift divided by 3.44, within 0.1 either way.
                Assert.InRange(Number(mil["AvgFilDrift"]), Number(moa["AvgFilDrift"]) / 3.44 - 0.1, Number(moa["AvgFilDrift"]) / 3.44 + 0.1);
                // Range 500 is shorter than the 1000 shown before, so drop must be smaller and the
                // velocity at the target higher.
                Assert.True(Number(near["Drop"]) < Number(moa["Drop"]));
                Assert.True(Number(near["Velocity"]) > Number(moa["Velocity"]));
            }
        }

        [Fact]
        public void ChoosingATarget_PutsItsRangeAngleAndInclinationIntoTheProfile()
        {
            using (var phone = new Phone())
            {
                string output = phone.Run("answer OK", "tab Targets", "pick TargetComboBox 2", "type Range 400", "type Angle 30", "type Inclination 5",
                    "tab Wind Value", "wait 2.5", "show", "pick TargetComboBox 1", "wait 2", "show");

                var second = Phone.Screen(output, 0);
                var first = Phone.Screen(output, 1);
                Assert.Equal(new[] { "2", "Target 2", "400", "30", "5" }, new[] { second["TargetComboBox"], second["TargetName"], second["Range"], second["Angle"], second["Inclination"] });
                // Entry 1 keeps its default name and range 100, and that shorter range gives a
                // higher velocity than target 2 at 400.
                Assert.Equal(new[] { "Target 1", "100" }, new[] { first["TargetName"], first["Range"] });
                Assert.True(Number(first["Velocity"]) > Number(second["Velocity"]));
            }
        }

        [Fact]
        public void MetersEitherSideOfNorth_AverageTheShortWayRound()
        {
            // 340 and 80 average to 30, a wind from the right; a plain sum would give 210.
            using (var phone = new Phone().WithReceiver(Phone.Repeat(300, Phone.Binary(7, 340, 2000), Phone.Binary(8, 80, 2000))))
            {
                // A positive drift shows the averaged direction came out on the right side; the
                // output is printed if it did not.
                string output = phone.Run("wait 1", "tab Wind Value", "wait 2.5", "show");

                Assert.True(Number(Phone.Screen(output)["AvgFilDrift"]) > 0, output);
            }
        }

        [Fact]
        public void WithWindZones_TheZoneMeterIsUsedInsteadOfTheAverage()
        {
            // Meter 7 at 10 mph and meter 8 at 20 mph: the average is 15 mph, zone 1 takes meter 8.
            using (var phone = new Phone().WithReceiver(Phone.Repeat(300, Phone.Binary(7, 90, 1000), Phone.Binary(8, 90, 2000))))
            {
                // The first show uses the two-meter average; then wind zones are turned on with
                // zone 1 fed by meter 8 alone.
                string output = phone.Run("wait 1", "tab Wind Value", "wait 2.5", "show",
                    "tab Profiles", "tap WindZones", "type Zone1Meter 8", "tab Wind Value", "wait 2.5", "show");

                double average = Number(Phone.Screen(output, 0)["AvgFilDrift"]);
                double zone = Number(Phone.Screen(output, 1)["AvgFilDrift"]);
                // Meter 8's 20 mph against the 15 mph average must raise the drift by more than
                // half a unit.
                Assert.True(zone > average + 0.5);
            }
        }

        [Fact]
        public void TheBracketWindow_IsSavedAndReadAgainAtTheNextStart()
        {
            using (var phone = new Phone())
            {
                // Picking 60 saves Window Length, which the next run reads back into the MaxMin
                // box.
                phone.Run("answer OK", "tab Wind Value", "pick MaxMin 60");
                string output = phone.Run("answer OK", "tab Wind Value", "show");

                Assert.Equal("60", phone.Preference("Window Length"));
                Assert.Equal("60", Phone.Screen(output)["MaxMin"]);
            }
        }
    }
}
