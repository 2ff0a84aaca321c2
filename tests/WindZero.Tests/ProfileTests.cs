/*
 * Checks that Profiles tab edits are written as JSON under the phone's Documents folder, read by a
 * later run and used by Wind Value. It also checks that a file that fails to parse leaves only its
 * own profile or target at defaults. Each test runs the host twice against one temporary home, so
 * the second run sees what the first saved. "answer OK" dismisses the connect alert that opens
 * each run without a receiver.
 */
using System.IO;
using System.Text.Json;
using Xunit;

namespace WindZero.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void AnEditedProfile_IsSaved_ReadAgainAtStart_AndUsedByWindValue()
        {
            using (var phone = new Phone())
            {
                // Combo entry 2 is saved as Profile1.json: the combo counts from 1 and the file
                // names from 0.
                phone.Run("answer OK", "tab Profiles", "pick ProfileComboBox 2", "type ProfileName Match 308", "type Bc 0.462", "type MuzzleVelocity 3100");

                using (JsonDocument saved = JsonDocument.Parse(File.ReadAllText(Path.Combine(phone.Documents, "Profile1.json"))))
                {
                    Assert.Equal("Match 308", saved.RootElement.GetProperty("profileName").GetString());
                    Assert.Equal(0.462, saved.RootElement.GetProperty("bc").GetDouble());
                    Assert.Equal(3100, saved.RootElement.GetProperty("v0").GetDouble());
                }

                // The second run shows entry 2 again, then on Wind Value compares it with entry 1,
                // so its muzzle velocity of 3100 must give the higher Velocity.
                string output = phone.Run("answer OK", "tab Profiles", "pick ProfileComboBox 2", "show",
                    "tab Wind Value", "wait 2.5", "show", "pick ProfileComboBox 1", "wait 2", "show");

                var profile = Phone.Screen(output, 0);
                Assert.Equal(new[] { "Match 308", "0.462", "3100" }, new[] { profile["ProfileName"], profile["Bc"], profile["MuzzleVelocity"] });
                var second = Phone.Screen(output, 1);
                var first = Phone.Screen(output, 2);
                Assert.Equal(new[] { "Match 308", "Profile 1" }, new[] { second["ProfileName"], first["ProfileName"] });
                Assert.True(double.Parse(second["Velocity"]) > double.Parse(first["Velocity"]));
            }
        }

        [Fact]
        public void SavedFilesThatCannotBeParsed_KeepTheirDefaults_AndTheOthersLoad()
        {
            using (var phone = new Phone())
            {
                phone.Run("answer OK", "tab Profiles", "pick ProfileComboBox 2", "type ProfileName Match 308");
                // A truncated string for entry 1's profile and a bare brace for target 1 cannot
                // parse, while Profile1.json from the first run still loads.
                File.WriteAllText(Path.Combine(phone.Documents, "Profile0.json"), "{\"profileName\": \"Match");
                File.WriteAllText(Path.Combine(phone.Documents, "Target0.json"), "{");

                string output = phone.Run("answer OK", "tab Profiles", "show", "pick ProfileComboBox 2", "show", "tab Targets", "show");

                Assert.Equal("Profile 1", Phone.Screen(output, 0)["ProfileName"]);
                Assert.Equal("Match 308", Phone.Screen(output, 1)["ProfileName"]);
                Assert.Equal("Target 1", Phone.Screen(output, 2)["TargetName"]);
            }
        }

        [Fact]
        public void DragCurveTwistAndSwitches_AreSavedAsTheCalculatorNumbersThem()
        {
            using (var phone = new Phone())
            {
                // The JSON stores choices as numbers: curve RA4 as 4 and twist Left as -1. Tapping
                // SpinDrift turns it off, and zone 2's meter and start sit at index 1.
                phone.Run("answer OK", "tab Profiles", "pick DragCurve RA4", "pick TwistDirection Left", "tap WindZones", "tap SpinDrift", "type Zone2Meter 8", "type Zone2Start 300");

                using (JsonDocument saved = JsonDocument.Parse(File.ReadAllText(Path.Combine(phone.Documents, "Profile0.json"))))
                {
                    JsonElement p = saved.RootElement;
                    Assert.Equal(4, p.GetProperty("dragCurve").GetInt32());
                    Assert.Equal(-1, p.GetProperty("twistDirection").GetInt32());
                    Assert.True(p.GetProperty("useWindZones").GetBoolean());
                    Assert.False(p.GetProperty("useSpinDrift").GetBoolean());
                    Assert.Equal(8, p.GetProperty("meterID")[1].GetInt32());
                    Assert.Equal(300, p.GetProperty("windStartRange")[1].GetDouble());
                }
            }
        }
    }
}
