/*
 * Checks how the app follows the link over time: a dropped link is shown as Disconnected and later
 * restored by the reconnect timer, and a meter that stops sending is marked Stopped once a minute
 * has passed.
 */
using System.Linq;
using Xunit;

namespace WindZero.Tests
{
    public class LinkTests
    {
        [Fact]
        public void DroppedLink_ShowsDisconnected_AndTheTimerConnectsAgain()
        {
            string[] frames = Phone.Repeat(10, Phone.Binary(7, 90, 1000))
                .Concat(new[] { "disconnect" })
                .Concat(Phone.Repeat(100, Phone.Binary(8, 90, 1000))).ToArray();
            using (var phone = new Phone().WithReceiver(frames))
            {
                string output = phone.Run("wait 3", "show", "wait 65", "show");

                Assert.Equal("[Disconnected]", Phone.Screen(output, 0)["ConnectBtn"]);
                Assert.Equal("[Connected]", Phone.Screen(output, 1)["ConnectBtn"]);
                Assert.Equal("Meter 8", Phone.Screen(output, 1)["Mtr2Name"]);
            }
        }
    }

    public class SilentMeterTests
    {
        [Fact]
        public void AMeterSilentForAMinute_IsShownAsNotUpdating()
        {
            using (var phone = new Phone().WithReceiver(Phone.Repeat(5, Phone.Binary(7, 90, 1000))))
            {
                // Only five frames are sent, so well before the second show the meter has been
                // silent for more than a minute.
                string output = phone.Run("wait 2", "tab Meter Details", "show", "wait 66", "show");

                Assert.Equal("Updating", Phone.Screen(output, 0)["MtrStatus1"]);
                Assert.Equal("Stopped", Phone.Screen(output, 1)["MtrStatus1"]);
            }
        }
    }
}
