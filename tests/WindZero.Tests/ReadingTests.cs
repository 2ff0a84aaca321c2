/*
 * Feeds hex notifications from a fake receiver and checks how frames are parsed. Binary '#' frames
 * and '$' frames become meters with speed, direction, RSSI and battery. A bad checksum, or 0xFF
 * before the last byte, drops a frame. Frames are rebuilt when split across or packed into
 * notifications, and a fourth meter is listed but left out of the three slots.
 */
using System.Linq;
using SkiaSharp;
using Xunit;

namespace WindZero.Tests
{
    public class ReadingTests
    {
        [Fact]
        public void Frames_BecomeMeters_IndicatorsAndCharts()
        {
            // Slots fill in the order meters are first seen: 7, 8, then the '$' frame's meter,
            // which shows as Meter 1.
            string[] frames = Phone.Repeat(30, Phone.Binary(7, 90, 1000), Phone.Binary(8, 80, 800), Phone.Hex(Phone.MiniFrame(270, 50)));
            using (var phone = new Phone().WithReceiver(frames))
            {
                string output = phone.Run("wait 3", "show", "tab Meter Details", "show");

                var meters = Phone.Screen(output, 0);
                Assert.Equal(new[] { "Meter 7", "Meter 8", "Meter 1" }, new[] { meters["Mtr1Name"], meters["Mtr2Name"], meters["Mtr3Name"] });
                var details = Phone.Screen(output, 1);
                // 1000 hundredths shows as 10.0 and direction as 90. The builder's default RSSI 60
                // and battery 37 tenths show as 60 and 3.7.
                Assert.Equal(new[] { "10.0", "90", "60", "3.7" }, new[] { details["MtrVel1"], details["MtrDir1"], details["MtrRssi1"], details["MtrBatt1"] });
                // A '$' frame's speed is in tenths of m/s: 50 is 11.2 mph.
                Assert.Equal(new[] { "11.2", "270" }, new[] { details["MtrVel3"], details["MtrDir3"] });
                Assert.True(phone.Pixels("WDirIndctr1", SKColors.Blue) > 0);
                Assert.True(phone.Pixels("WSpdChrt", SKColors.Green) > 0);
                Assert.True(phone.Pixels("WAppSpdChrt", SKColors.Red) > 0);
            }
        }

        [Fact]
        public void BadChecksum_ShowsOnTheStatusLabel_AndAddsNoMeter()
        {
            byte[] frame = Phone.BinaryFrame(7, 90, 1000);
            // Flipping the low bit of byte 10, the xor of bytes 0-9, breaks the checksum while
            // every data byte stays the same.
            frame[10] ^= 0x01;
            using (var phone = new Phone().WithReceiver(Phone.Hex(frame)))
            {
                string output = phone.Run("wait 1.5", "show");

                Assert.StartsWith("Bad Chksum", Phone.Screen(output)["StsLbl"]);
                // With no meter added, the first name box holds only its prefix and an empty id.
                Assert.Equal("Meter ", Phone.Screen(output)["Mtr1Name"]);
            }
        }

        [Fact]
        public void FFBeforeTheLastByte_DropsTheFrame_ButIsDataAtTheLastByte()
        {
            // rssi 0xFF puts 0xFF at byte 1 of the first frame, which drops it; the second frame
            // has 0xFF at byte 11, its last, where it counts as data. Both arrive in one
            // notification, then the kept frame again alone.
            byte[] aborted = Phone.BinaryFrame(7, 90, 1000, rssi: 0xFF);
            byte[] kept = Phone.BinaryFrame(8, 90, 1000);
            kept[11] = 0xFF;
            using (var phone = new Phone().WithReceiver(Phone.Hex(aborted, kept), Phone.Hex(kept)))
            {
                string output = phone.Run("wait 3", "show");

                Assert.Equal("Meter 8", Phone.Screen(output)["Mtr1Name"]);
                Assert.Equal("Meter ", Phone.Screen(output)["Mtr2Name"]);
            }
        }

        [Fact]
        public void Frames_AreReassembledAcrossAndWithinNotifications()
        {
            string two = Phone.Hex(Phone.BinaryFrame(7, 90, 1000), Phone.BinaryFrame(8, 90, 1000));
            byte[] split = Phone.BinaryFrame(9, 90, 1000);
            // One notification packs two whole frames, then meter 9's first five bytes and its
            // other seven come in two more.
            using (var phone = new Phone().WithReceiver(two, Phone.Hex(split.Take(5).ToArray()), Phone.Hex(split.Skip(5).ToArray())))
            {
                string output = phone.Run("wait 3", "show");

                var meters = Phone.Screen(output);
                Assert.Equal(new[] { "Meter 7", "Meter 8", "Meter 9" }, new[] { meters["Mtr1Name"], meters["Mtr2Name"], meters["Mtr3Name"] });
            }
        }

        [Fact]
        public void AFourthMeter_IsSeenButNotShown_WhenTheThreeSlotsAreFull()
        {
            string[] frames = Phone.Repeat(3, Phone.Binary(7, 90, 1000), Phone.Binary(8, 90, 1000), Phone.Binary(9, 90, 1000), Phone.Binary(10, 90, 1000));
            using (var phone = new Phone().WithReceiver(frames))
            {
                string output = phone.Run("wait 2", "tab Meter Details", "show", "tap ActiveMetersBtn", "show");

                var details = Phone.Screen(output, 0);
                Assert.Equal(new[] { "7", "8", "9" }, new[] { details["MtrName1"], details["MtrName2"], details["MtrName3"] });
                var active = Phone.Screen(output, 1);
                Assert.Equal(new[] { "10", "[Hide]" }, new[] { active["Id4"], active["Show4"] });
            }
        }
    }
}
