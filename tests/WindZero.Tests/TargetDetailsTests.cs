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
    }
}
