using System.Linq;
using SkiaSharp;
using Xunit;

namespace WindZero.Tests
{
    public class TargetDetailsTests
    {
        [Fact]
        public void Entries_AreSaved_ReadAgainAtStart_AndTheChartShowsTheDriftMarkers()
        {
            using (var phone = new Phone().WithReceiver(Phone.Repeat(100, Phone.Binary(7, 90, 1000))))
            {
                phone.Run("wait 1", "tab Target Details", "type Drift1 0.5", "type Spin2 0.3", "type Direction3 45", "wait 2.5");

                Assert.True(phone.Pixels("TargetChrt", SKColors.Red) > 0);
                string output = phone.Run("tab Target Details", "show");
                var screen = Phone.Screen(output);
                Assert.Equal(new[] { "0.5", "0.3", "45" }, new[] { screen["Drift1"], screen["Spin2"], screen["Direction3"] });
            }
        }

        [Fact]
        public void ComingBackWithinTwoSeconds_StepsTheDriftFilterNoFaster()
        {
            using (var phone = new Phone().WithReceiver(Phone.Repeat(100, Phone.Binary(7, 90, 1500))))
            {
                // Five visits in a second, then 5 s: one filter step a visit and one every 2 s.
                phone.Run("wait 1", "tab Settings", "pick Filter 0.05", "tab Target Details", "tab Wind Meters", "tab Target Details",
                    "tab Wind Meters", "tab Target Details", "tab Wind Meters", "tab Target Details", "tab Wind Meters", "tab Target Details", "wait 5");

                using (SKBitmap chart = phone.Bitmap("TargetChrt"))
                {
                    // Target 2's row middle: the chart is the canvas less its 35 px label band, in six rows.
                    int y = (int)((chart.Height - 35) / 6.0 * 1.5);
                    int[] green = Enumerable.Range(0, chart.Width).Where(x => chart.GetPixel(x, y) == SKColors.Green).ToArray();
                    // The drift marker is the longest green run; the filtered marker's outline starts at the first green pixel.
                    var runs = green.Select((x, i) => (x, i)).GroupBy(p => p.x - p.i).Select(g => (Start: g.First().x, End: g.Last().x));
                    var marker = runs.OrderByDescending(r => r.End - r.Start).First();
                    double half = (marker.End - marker.Start) / 2.0, zero = chart.Width / 2.0;
                    double filtered = (green.Min() + half - zero) / (marker.Start + half - zero);
                    // About 7 steps of 5% give 0.3; each visit's loop left running gives 0.5 or more.
                    Assert.InRange(filtered, 0.2, 0.42);
                }
            }
        }
    }
}
