using System.Collections.Generic;
using System.Linq;
using WindZero.Services;

namespace WindZero.Views
{
    /// <summary>
    /// Binding context of the profile and target combo boxes: the numbers of the calculator's
    /// profiles and targets, counting from 1.
    /// </summary>
    public class ProfileTargetInfo
    {
        BallisticsCalculator bCalc = new BallisticsCalculator();

        public List<string> Profiles { get; }
        public List<string> Targets { get; }

        public ProfileTargetInfo()
        {
            Profiles = Enumerable.Range(1, bCalc.getProfiles().Length).Select(n => n.ToString()).ToList();
            Targets = Enumerable.Range(1, bCalc.getTargets().Length).Select(n => n.ToString()).ToList();
        }
    }
}
