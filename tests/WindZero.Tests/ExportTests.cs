/*
 * Checks the history export behind HistBtn: the CSV written under Documents, the copy handed to
 * the platform under Exports, the number format under a locale whose decimal mark is a comma, that
 * each export writes the file afresh, and the alert and status when storage permission is refused.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace WindZero.Tests
{
    public class ExportTests
    {
        [Fact]
        public void Export_WritesTheHistory_AndHandsItToThePlatform()
        {
            using (var phone = new Phone().WithReceiver(Phone.Repeat(5, Phone.Binary(7, 90, 1000))))
            {
                string output = phone.Run("wait 1.5", "tap HistBtn", "show");

                Assert.Equal("Data Exported", Phone.Screen(output)["StsLbl"]);
                Assert.True(File.Exists(Path.Combine(phone.Documents, "WM History.csv")));
                string[] lines = File.ReadAllLines(Path.Combine(phone.Exports, "WM History"));
                Assert.NotEmpty(lines);
                // Binary(7, 90, 1000) comes out as meter 7, then 90, then 10.00 twice, so the
                // third argument is shown divided by 100 with two decimals.
                Assert.All(lines, line => Assert.StartsWith("7,90,10.00,10.00,", line));
            }
        }

        [Fact]
        public void WhereTheDecimalMarkIsAComma_EachLineStillHasFiveFields()
        {
            using (var phone = new Phone().WithReceiver(Phone.Repeat(5, Phone.Binary(7, 90, 1050))))
            {
                // Under this locale, formatting that follows the culture would write 10.50 as
                // 10,50; the assertions below expect a dot, since a comma would split the speed
                // into extra fields.
                phone.Settings["LANG"] = "de_DE.UTF-8";
                phone.Run("wait 1.5", "tap HistBtn");

                string[] lines = File.ReadAllLines(Path.Combine(phone.Documents, "WM History.csv"));
                Assert.NotEmpty(lines);
                Assert.All(lines, line => Assert.StartsWith("7,90,10.50,10.50,", line));
                Assert.All(lines, line => Assert.Equal(5, line.Split(',').Length));
            }
        }

        [Fact]
        public void AMeterWithOneReading_IsExported_AndEachExportStartsTheFileAgain()
        {
            using (var phone = new Phone().WithReceiver(new[] { Phone.Binary(21, 90, 1000) }.Concat(Phone.Repeat(3, Phone.Binary(22, 90, 2000))).ToArray()))
            {
                phone.Run("wait 1.5", "tap HistBtn", "tap HistBtn");

                string[] lines = File.ReadAllLines(Path.Combine(phone.Documents, "WM History.csv"));
                // Had the second tap appended to the file, the counts would be 2 and 6; 1 and 3
                // show the file is started again, and that meter 21, heard only once, still gets
                // its line.
                Assert.Equal(new[] { 1, 3 }, new[] { lines.Count(line => line.StartsWith("21,")), lines.Count(line => line.StartsWith("22,")) });
            }
        }

        [Fact]
        public void RefusedStoragePermission_Alerts_AndNothingToExport_Fails()
        {
            using (var phone = new Phone())
            {
                phone.Settings["PERMISSIONS_REFUSED"] = "StorageWrite";

                string output = phone.Run("answer OK", "tap HistBtn", "answer OK", "show");

                Assert.Contains("ALERT Export Data: You didn't give permission. If you wish to give permission, please agree to the permission [OK]", output);
                Assert.Equal("Data Export Failed", Phone.Screen(output)["StsLbl"]);
            }
        }
    }
}
