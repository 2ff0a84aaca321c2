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
                phone.Run("answer OK", "tab Targets", "pick TargetComboBox 3", "type TargetName Gong", "type Range 600", "type Angle 30", "type Inclination 5", "type Stage 2");

                Assert.True(File.Exists(Path.Combine(phone.Documents, "Target2.json")));
                string output = phone.Run("answer OK", "tab Targets", "pick TargetComboBox 3", "show");

                var screen = Phone.Screen(output);
                Assert.Equal(new[] { "Gong", "600", "30", "5", "2" }, new[] { screen["TargetName"], screen["Range"], screen["Angle"], screen["Inclination"], screen["Stage"] });
            }
        }
    }
}
