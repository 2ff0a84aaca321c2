/*
 * Checks that an edited target is saved and loaded by the next run, and that a target picked on
 * Wind Value is the one Targets opens on.
 */
using System.IO;
using Xunit;

namespace WindZero.Tests
{
    public class TargetTests
    {
        [Fact]
        public void AnEditedTarget_IsSaved_AndReadAgainAtStart()
        {
            using (var phone = new Phone())
            {
                // Combo entry 3 is saved as Target2.json, one less than the entry number.
                phone.Run("answer OK", "tab Targets", "pick TargetComboBox 3", "type TargetName Gong", "type Range 600", "type Angle 30", "type Inclination 5", "type Stage 2");

                Assert.True(File.Exists(Path.Combine(phone.Documents, "Target2.json")));
                string output = phone.Run("answer OK", "tab Targets", "pick TargetComboBox 3", "show");

                var screen = Phone.Screen(output);
                Assert.Equal(new[] { "Gong", "600", "30", "5", "2" }, new[] { screen["TargetName"], screen["Range"], screen["Angle"], screen["Inclination"], screen["Stage"] });
            }
        }

        [Fact]
        public void ATargetChosenOnWindValue_IsTheOneShownOnTargets()
        {
            using (var phone = new Phone())
            {
                // Targets is opened first after a choice of target 3, then again after a choice of 4.
                string output = phone.Run("answer OK", "tab Wind Value", "pick TargetComboBox 3", "tab Targets", "show",
                    "tab Wind Value", "pick TargetComboBox 4", "tab Targets", "show");

                var first = Phone.Screen(output, 0);
                var again = Phone.Screen(output, 1);
                // Both the combo and the name follow the Wind Value choice, on the first visit and
                // again after it changes.
                Assert.Equal(new[] { "3", "Target 3" }, new[] { first["TargetComboBox"], first["TargetName"] });
                Assert.Equal(new[] { "4", "Target 4" }, new[] { again["TargetComboBox"], again["TargetName"] });
            }
        }
    }
}
