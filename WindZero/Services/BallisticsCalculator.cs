/*
 * Computes bullet drop, wind drift, remaining velocity, energy and time of flight by stepping the
 * shot one yard at a time through a drag model built from Mach/drag-coefficient tables. It also
 * keeps ten shooting profiles and twenty targets in static arrays that every instance shares, and
 * persists them one slot per JSON file in the documents folder. The constructor fills both arrays
 * once with defaults and then overlays any saved files. trajectory() first runs a zero shot to
 * find the bore elevation for zeroRange, then calls trajectoryCalculate with that elevation.
 * trajectoryCalculate draws air density, altitude, stability and drag from the helper methods and
 * converts its inch results to MOA and mils.
 */
using System;
using System.Text.Json;
using System.IO;
using Xamarin.Essentials;

namespace WindZero.Services{
    public class BallisticsCalculator{
        private const double PI = Math.PI;
        private const double E = 2.71828;
        private const double GRAVITY = 32.174;
        private const double EARTH_ROTATION_RATE = 0.00007292;
        /// <summary>
        /// Each M_ array lists Mach numbers in ascending order, and the D_ array of the same suffix
        /// holds the drag coefficient at each of them. interpolate walks the two in step, so a pair
        /// must be edited together and keep the same length.
        /// </summary>
        double[] M_G7 = { 0, 0.05, 0.1, 0.15, 0.2, 0.25, 0.3, 0.35, 0.4, 0.45, 0.5, 0.55, 0.6, 0.65, 0.7, 0.725, 0.75, 0.775, 0.8, 0.825, 0.85, 0.875, 0.9, 0.925, 0.95, 0.975, 1, 1.025, 1.05, 1.075, 1.1, 1.125, 1.15, 1.2, 1.25, 1.3, 1.35, 1.4, 1.5, 1.55, 1.6, 1.65, 1.7, 1.75, 1.8, 1.85, 1.9, 1.95, 2, 2.05, 2.1, 2.15, 2.2, 2.25, 2.3, 2.35, 2.4, 2.45, 2.5, 2.55, 2.6, 2.65, 2.7, 2.75, 2.8, 2.85, 2.9, 2.95, 3, 3.1, 3.2, 3.3, 3.4, 3.5, 3.6, 3.7, 3.8, 3.9, 4, 4.2, 4.4, 4.6, 4.8, 5.0 };
        double[] D_G7 = { 0.1198, 0.1197, 0.1196, 0.1194, 0.1193, 0.1194, 0.1194, 0.1194, 0.1193, 0.1193, 0.1194, 0.1193, 0.1194, 0.1197, 0.1202, 0.1207, 0.1215, 0.1226, 0.1242, 0.1266, 0.1306, 0.1368, 0.1464, 0.166, 0.2054, 0.2993, 0.3803, 0.4015, 0.4043, 0.4034, 0.4014, 0.3987, 0.3955, 0.3884, 0.3810, 0.3732, 0.3657, 0.3580, 0.3440, 0.3376, 0.3315, 0.3260, 0.3209, 0.3160, 0.3117, 0.3078, 0.3042, 0.3010, 0.2980, 0.2951, 0.2922, 0.2892, 0.2864, 0.2835, 0.2807, 0.2779, 0.2752, 0.2725, 0.2697, 0.2670, 0.2643, 0.2615, 0.2588, 0.2561, 0.2533, 0.2506, 0.2479, 0.2451, 0.2424, 0.2368, 0.2313, 0.2258, 0.2205, 0.2154, 0.2106, 0.2060, 0.2017, 0.1975, 0.1935, 0.1861, 0.1793, 0.1730, 0.1672, 0.1618 };

        double[] M_G1 = { 0, 0.05, 0.1, 0.15, 0.2, 0.25, 0.3, 0.35, 0.4, 0.45, 0.5, 0.55, 0.6, 0.7, 0.725, 0.75, 0.775, 0.8, 0.825, 0.85, 0.875, 0.9, 0.925, 0.95, 0.975, 1, 1.025, 1.05, 1.075, 1.1, 1.125, 1.15, 1.2, 1.25, 1.3, 1.35, 1.4, 1.45, 1.5, 1.55, 1.6, 1.65, 1.7, 1.75, 1.8, 1.85, 1.9, 1.95, 2, 2.05, 2.1, 2.15, 2.2, 2.25, 2.3, 2.35, 2.4, 2.45, 2.5, 2.6, 2.7, 2.8, 2.9, 3, 3.1, 3.2, 3.3, 3.4, 3.5, 3.6, 3.7, 3.8, 3.9, 4, 4.2, 4.4, 4.6, 4.8, 5 };
        double[] D_G1 = { 0.2629, 0.2558, 0.2487, 0.2413, 0.2344, 0.2278, 0.2214, 0.2155, 0.2104, 0.2061, 0.2032, 0.202, 0.2034, 0.2165, 0.223, 0.2313, 0.2417, 0.2546, 0.2706, 0.2901, 0.3136, 0.3415, 0.3734, 0.4084, 0.4448, 0.4805, 0.5136, 0.5427, 0.5677, 0.5883, 0.6053, 0.6191, 0.6393, 0.6518, 0.6589, 0.6621, 0.6625, 0.6607, 0.6573, 0.6528, 0.6474, 0.6413, 0.6347, 0.6280, 0.6210, 0.6141, 0.6072, 0.6003, 0.5934, 0.5867, 0.5804, 0.5743, 0.5685, 0.5630, 0.5577, 0.5527, 0.5481, 0.5438, 0.5397, 0.5325, 0.5264, 0.5211, 0.5168, 0.5133, 0.5105, 0.5084, 0.5067, 0.5054, 0.5040, 0.5030, 0.5022, 0.5016, 0.5010, 0.5006, 0.4998, 0.4995, 0.4992, 0.4990, 0.4988 };

        double[] M_RA4 = { 0.0, 0.05, 0.1, 0.15, 0.2, 0.25, 0.3, 0.35, 0.4, 0.45, 0.5, 0.55, 0.6, 0.65, 0.7, 0.725, 0.75, 0.775, 0.8, 0.825, 0.85, 0.875, 0.9, 0.925, 0.95, 0.975, 1.0, 1.025, 1.05, 1.075, 1.1, 1.125, 1.15, 1.175, 1.2, 1.225, 1.25, 1.275, 1.3, 1.325, 1.35, 1.375, 1.4, 1.425, 1.45, 1.475, 1.5, 1.525, 1.55, 1.575, 1.6, 1.625, 1.65, 1.675, 1.7, 1.725, 1.75, 1.775, 1.8, 1.825, 1.85, 1.875, 1.9, 1.925, 1.95, 2, 2.1, 2.2, 2.3, 2.4, 2.5, 2.6, 2.65, 2.7, 2.8, 2.9, 3, 3.1, 3.2, 3.3, 3.4, 3.5, 3.6, 3.7, 3.8, 3.9, 4 };
        double[] D_RA4 = { 0.2283, 0.2283, 0.2282, 0.2281, 0.2281, 0.2281, 0.2281, 0.2281, 0.2281, 0.2281, 0.2281, 0.2281, 0.2281, 0.2281, 0.2288, 0.2296, 0.2307, 0.2320, 0.2334, 0.2359, 0.2389, 0.2480, 0.2604, 0.2819, 0.3111, 0.3496, 0.3975, 0.4530, 0.5010, 0.5476, 0.5719, 0.5895, 0.5943, 0.5933, 0.5881, 0.5810, 0.5736, 0.5690, 0.5651, 0.5629, 0.5609, 0.5591, 0.5575, 0.5558, 0.5543, 0.5527, 0.5513, 0.5499, 0.5485, 0.5472, 0.5460, 0.5449, 0.5438, 0.5428, 0.5419, 0.5410, 0.5401, 0.5393, 0.5385, 0.5377, 0.5369, 0.5361, 0.5354, 0.5346, 0.5338, 0.5323, 0.5294, 0.5267, 0.5240, 0.5216, 0.5193, 0.5170, 0.5160, 0.5149, 0.5129, 0.5109, 0.5091, 0.5074, 0.5058, 0.5043, 0.5029, 0.5017, 0.5006, 0.4995, 0.4986, 0.4977, 0.4969 };

        double[] M_G2 = { 0, 0.05, 0.1, 0.15, 0.2, 0.25, 0.3, 0.35, 0.4, 0.45, 0.5, 0.55, 0.6, 0.65, 0.7, 0.75, 0.77, 0.8, 0.82, 0.85, 0.87, 0.9, 0.92, 0.95, 0.97, 1, 1.02, 1.05, 1.07, 1.1, 1.12, 1.15, 1.17, 1.2, 1.25, 1.3, 1.35, 1.4, 1.45, 1.5, 1.55, 1.6, 1.65, 1.7, 1.75, 1.8, 1.85, 1.9, 1.95, 2, 2.05, 2.1, 2.15, 2.2, 2.25, 2.3, 2.35, 2.4, 2.45, 2.5, 2.55, 2.6, 2.65, 2.7, 2.75, 2.8, 2.85, 2.9, 2.95, 3, 3.1, 3.2, 3.3, 3.4, 3.5, 3.6, 3.7, 3.8, 3.9, 4, 4.2, 4.4, 4.6, 4.8, 5.0 };
        double[] D_G2 = { 0.2303, 0.2298, 0.2287, 0.2271, 0.2251, 0.2227, 0.2196, 0.2156, 0.2107, 0.2048, 0.1980, 0.1905, 0.1828, 0.1758, 0.1702, 0.1669, 0.1664, 0.1667, 0.1682, 0.1711, 0.1761, 0.1831, 0.2004, 0.2589, 0.3492, 0.3983, 0.4075, 0.4103, 0.4114, 0.4106, 0.4089, 0.4068, 0.4046, 0.4021, 0.3966, 0.3904, 0.3835, 0.3759, 0.3678, 0.3594, 0.3512, 0.3432, 0.3356, 0.3282, 0.3213, 0.3149, 0.3089, 0.3033, 0.2982, 0.2933, 0.2889, 0.2846, 0.2806, 0.2768, 0.2731, 0.2696, 0.2663, 0.2632, 0.2602, 0.2572, 0.2543, 0.2515, 0.2487, 0.2460, 0.2433, 0.2408, 0.2382, 0.2357, 0.2333, 0.2309, 0.2262, 0.2217, 0.2173, 0.2132, 0.2091, 0.2052, 0.2014, 0.1978, 0.1944, 0.1912, 0.1851, 0.1794, 0.1741, 0.1693, 0.1648 };

        double[] M_G5 = { 0, 0.05, 0.1, 0.15, 0.2, 0.25, 0.3, 0.35, 0.4, 0.45, 0.5, 0.55, 0.6, 0.65, 0.7, 0.75, 0.8, 0.85, 0.875, 0.9, 0.925, 0.95, 0.975, 1, 1.025, 1.05, 1.075, 1.1, 1.15, 1.2, 1.25, 1.3, 1.35, 1.4, 1.45, 1.5, 1.55, 1.6, 1.65, 1.7, 1.75, 1.8, 1.85, 1.9, 1.95, 2, 2.05, 2.1, 2.15, 2.2, 2.25, 2.3, 2.35, 2.4, 2.45, 2.5, 2.6, 2.7, 2.8, 2.9, 3, 3.1, 3.2, 3.3, 3.4, 3.5, 3.6, 3.7, 3.8, 3.9, 4, 4.2, 4.4, 4.6, 4.8, 5.0 };
        double[] D_G5 = { 0.1710, 0.1719, 0.1727, 0.1732, 0.1734, 0.1730, 0.1718, 0.1696, 0.1668, 0.1637, 0.1603, 0.1566, 0.1529, 0.1497, 0.1473, 0.1463, 0.1489, 0.1583, 0.1672, 0.1815, 0.2051, 0.2413, 0.2884, 0.3379, 0.3785, 0.4032, 0.4147, 0.4201, 0.4278, 0.4338, 0.4373, 0.4392, 0.4403, 0.4406, 0.4401, 0.4386, 0.4362, 0.4328, 0.4286, 0.4237, 0.4182, 0.4121, 0.4057, 0.3991, 0.3926, 0.3861, 0.3800, 0.3741, 0.3684, 0.3630, 0.3578, 0.3529, 0.3481, 0.3435, 0.3391, 0.3349, 0.3269, 0.3194, 0.3125, 0.3060, 0.2999, 0.2942, 0.2889, 0.2838, 0.2790, 0.2745, 0.2703, 0.2662, 0.2624, 0.2588, 0.2553, 0.2488, 0.2429, 0.2376, 0.2326, 0.2280 };

        double[] M_G6 = { 0, 0.05, 0.1, 0.15, 0.2, 0.25, 0.3, 0.35, 0.4, 0.45, 0.5, 0.55, 0.6, 0.65, 0.7, 0.75, 0.8, 0.85, 0.875, 0.9, 0.925, 0.95, 0.975, 1, 1.025, 1.05, 1.075, 1.1, 1.125, 1.15, 1.175, 1.2, 1.225, 1.25, 1.3, 1.35, 1.4, 1.45, 1.5, 1.55, 1.6, 1.65, 1.7, 1.75, 1.8, 1.85, 1.9, 1.95, 2, 2.05, 2.1, 2.15, 2.2, 2.25, 2.3, 2.35, 2.4, 2.45, 2.5, 2.6, 2.7, 2.8, 2.9, 3, 3.1, 3.2, 3.3, 3.4, 3.5, 3.6, 3.7, 3.8, 3.9, 4, 4.2, 4.4, 4.6, 4.8, 5.0 };
        double[] D_G6 = { 0.2617, 0.2553, 0.2491, 0.2432, 0.2376, 0.2324, 0.2278, 0.2238, 0.2205, 0.2177, 0.2155, 0.2138, 0.2126, 0.2121, 0.2122, 0.2132, 0.2154, 0.2194, 0.2229, 0.2297, 0.2449, 0.2732, 0.3141, 0.3597, 0.3994, 0.4261, 0.4402, 0.4465, 0.4490, 0.4497, 0.4494, 0.4482, 0.4464, 0.4441, 0.4390, 0.4336, 0.4279, 0.4221, 0.4162, 0.4102, 0.4042, 0.3981, 0.3919, 0.3855, 0.3788, 0.3721, 0.3652, 0.3583, 0.3515, 0.3447, 0.3381, 0.3314, 0.3249, 0.3185, 0.3122, 0.3060, 0.3000, 0.2941, 0.2883, 0.2772, 0.2668, 0.2574, 0.2487, 0.2407, 0.2333, 0.2265, 0.2202, 0.2144, 0.2089, 0.2039, 0.1991, 0.1947, 0.1905, 0.1866, 0.1794, 0.1730, 0.1673, 0.1621, 0.1574 };

        double[] M_G8 = { 0, 0.05, 0.1, 0.15, 0.2, 0.25, 0.3, 0.35, 0.4, 0.45, 0.5, 0.55, 0.6, 0.65, 0.7, 0.75, 0.8, 0.825, 0.85, 0.875, 0.9, 0.925, 0.95, 0.975, 1, 1.025, 1.05, 1.075, 1.1, 1.125, 1.15, 1.2, 1.25, 1.3, 1.35, 1.4, 1.45, 1.5, 1.55, 1.6, 1.65, 1.7, 1.75, 1.8, 1.85, 1.9, 1.95, 2, 2.05, 2.1, 2.15, 2.2, 2.25, 2.3, 2.35, 2.4, 2.45, 2.5, 2.6, 2.7, 2.8, 2.9, 3, 3.1, 3.2, 3.3, 3.4, 3.5, 3.6, 3.7, 3.8, 3.9, 4, 4.2, 4.4, 4.6, 4.8, 5.0 };
        double[] D_G8 = { 0.2105, 0.2105, 0.2104, 0.2104, 0.2103, 0.2103, 0.2103, 0.2103, 0.2103, 0.2102, 0.2102, 0.2102, 0.2102, 0.2102, 0.2103, 0.2103, 0.2104, 0.2104, 0.2105, 0.2106, 0.2109, 0.2183, 0.2571, 0.3358, 0.4068, 0.4378, 0.4476, 0.4493, 0.4477, 0.4450, 0.4419, 0.4353, 0.4283, 0.4208, 0.4133, 0.4059, 0.3986, 0.3915, 0.3845, 0.3777, 0.3710, 0.3645, 0.3581, 0.3519, 0.3458, 0.3400, 0.3343, 0.3288, 0.3234, 0.3182, 0.3131, 0.3081, 0.3032, 0.2983, 0.2937, 0.2891, 0.2845, 0.2802, 0.2720, 0.2642, 0.2569, 0.2499, 0.2432, 0.2368, 0.2308, 0.2251, 0.2197, 0.2147, 0.2101, 0.2058, 0.2019, 0.1983, 0.1950, 0.1890, 0.1837, 0.1791, 0.1750, 0.1713 };

        private const int maxWindZone = 8;
        private const int maxProfiles = 10;
        /// <summary>
        /// These arrays are static, so every BallisticsCalculator sees the same slots.
        /// currentProfile and currentTarget are plain indexes into them, and the setters do no
        /// range check.
        /// </summary>
        public static TrajectoryOptions[] profileList = null;
        public static int currentProfile = 0;
        private static bool initProfiles = false;

        private const int maxTargets = 20;
        public static Target[] targetList = null;
        public static int currentTarget = 0;
        private static bool initTargets = false;

        /// <summary>
        /// The static flag makes the build-and-load work run once per process; later constructions
        /// return at once and keep the loaded slots. Defaults are written into every slot before
        /// loading, so a slot with no saved file keeps the name "Profile N" or "Target N", where N
        /// is the slot index plus one.
        /// </summary>
        public BallisticsCalculator(){
            if (initProfiles)
                return;
            profileList = new TrajectoryOptions[maxProfiles];
            for (int i = 0; i < profileList.Length; i++){
                profileList[i] = new TrajectoryOptions();
                profileList[i].profileName = "Profile " + (i + 1).ToString();
            }
            initProfiles = true;
            loadAllProfiles();
            targetList = new Target[maxTargets];
            for (int i = 0; i < targetList.Length; i++){
                targetList[i] = new Target();
                targetList[i].targetName = "Target " + (i + 1).ToString();
            }
            initTargets = true;
            loadAllTargets();
        }

        public TrajectoryOptions[] getProfiles(){
            return profileList;
        }

        public int getCurrentProfile(){
            return currentProfile;
        }

        public void setCurrentProfile(int ct){
            currentProfile = ct;
        }

        /// <summary>
        /// Writes to the slot picked by currentProfile, so profileList must already exist (the
        /// constructor has run) and currentProfile must lie within 0–9.
        /// </summary>
        public void setCurrentRange(int r){
            profileList[currentProfile].range = r;
        }

        /// <summary>
        /// Any failure, including an index outside 0–9 or an I/O error, is caught and returned as
        /// null; on success the full file path is returned. Slot 0 is written as "Profile0.json",
        /// while its default name reads "Profile 1".
        /// </summary>
        public string saveProfile(int ap){
            try{
                JsonSerializerOptions options = new JsonSerializerOptions();
                // TrajectoryOptions exposes public fields rather than properties, and
                // System.Text.Json skips fields unless IncludeFields is set. The same option must
                // be used when reading the file back, or every field stays at its default.
                options.IncludeFields = true;
                string jsonString = JsonSerializer.Serialize(profileList[ap], options);
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string fileName = "Profile" + ap.ToString() + ".json";
                string fullPath = Path.Combine(appDataPath, fileName);
                File.WriteAllText(fullPath, jsonString);
                return fullPath;
            }catch (Exception){
                return null;
            }
        }
        /// <summary>
        /// Returns false when no file exists for the slot, or when it cannot be read or parsed; the
        /// slot then keeps what it held.
        /// </summary>
        public bool loadProfile(int ap){
            // The path is built exactly as in saveProfile, so a slot reloads only the file that
            // the same index wrote.
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string fileName = "Profile" + ap.ToString() + ".json";
            string fullPath = Path.Combine(appDataPath, fileName);
            if (!File.Exists(fullPath))
                return false;
            try{
                string jsonString = File.ReadAllText(fullPath);
                JsonSerializerOptions options = new JsonSerializerOptions();
                options.IncludeFields = true;
                profileList[ap] = JsonSerializer.Deserialize<TrajectoryOptions>(jsonString, options);
            }catch (Exception){
                return false;
            }
            return true;
        }
        /// <summary>
        /// The per-slot results are ignored, so the method returns true even when no file could be
        /// loaded.
        /// </summary>
        public bool loadAllProfiles(){
            for (int i = 0; i < maxProfiles; i++){
                loadProfile(i);
            }
            return true;
        }

        public Target[] getTargets(){
            return targetList;
        }

        public int getCurrentTarget(){
            return currentTarget;
        }

        public void setCurrentTarget(int ct){
            currentTarget = ct;
        }

        /// <summary>
        /// Mirrors saveProfile with the "Target" file prefix: it returns the full path, or null
        /// when anything throws, including an index outside 0–19.
        /// </summary>
        public string saveTarget(int ap){
            try{
                JsonSerializerOptions options = new JsonSerializerOptions();
                options.IncludeFields = true;
                string jsonString = JsonSerializer.Serialize(targetList[ap], options);
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string fileName = "Target" + ap.ToString() + ".json";
                string fullPath = Path.Combine(appDataPath, fileName);
                File.WriteAllText(fullPath, jsonString);
                return fullPath;
            }catch (Exception){
                return null;
            }
        }
        /// <summary>
        /// The existence check comes before the try, so a missing file returns false without
        /// raising an exception.
        /// </summary>
        public bool loadTarget(int ap){
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string fileName = "Target" + ap.ToString() + ".json";
            string fullPath = Path.Combine(appDataPath, fileName);
            if (!File.Exists(fullPath))
                return false;
            try{
                string jsonString = File.ReadAllText(fullPath);
                JsonSerializerOptions options = new JsonSerializerOptions();
                options.IncludeFields = true;
                // The slot gets a new object, as with profiles; a file that cannot be read or
                // parsed leaves the slot as it was.
                targetList[ap] = JsonSerializer.Deserialize<Target>(jsonString, options);
            }catch (Exception){
                return false;
            }
            return true;
        }
        /// <summary>
        /// As with profiles, missing or unreadable target files are skipped and the method still
        /// returns true.
        /// </summary>
        public bool loadAllTargets(){
            for (int i = 0; i < maxTargets; i++){
                loadTarget(i);
            }
            return true;
        }
        public double degToRad(double deg){
            return (deg * PI / 180);
        }

        /// <summary>
        /// Divides the inches by hundreds of yards and then by 1.0472. Example: inchToMoa(10.472,
        /// 1000) = 10.472 / 10 / 1.0472 = 1.0. When yards is 0 the division yields NaN or infinity.
        /// </summary>
        public double inchToMoa(double inches, double yards) {
            return (inches / (yards / 100)) / 1.0472;
        }
        /// <summary>
        /// 3.43774677 is 3437.74677 / 1000, so the MOA value is divided into mils. Example: 10 in
        /// at 100 yd gives 9.549 MOA, which becomes 2.778 mils.
        /// </summary>
        public double inchToMils(double inches, double yards) {
            return inchToMoa(inches, yards) / 3.43774677;
            }

        /// <summary>
        /// The inverse of inchToMoa. Example: moaToInch(1, 1000) = 10 × 1 × 1.0472 = 10.472 in.
        /// </summary>
        public double moaToInch(double moa, double yards) {
            return ((yards / 100) * moa) * 1.0472;    
        }
        /// <summary>
        /// Mutates the caller's options: gunElevationAngleMinutes is reset and then replaced by the
        /// zeroing result, so a value set beforehand is always overwritten.
        /// </summary>
        public Trajectory trajectory(TrajectoryOptions options){
            options.gunElevationAngleMinutes = 0;
            int zero = options.zeroRange;
            Trajectory trajectory;
            // The zero shot runs on a copy with latitude, azimuth, spin drift and aerodynamic jump
            // removed, so the elevation found reflects plain drop only. Example: a zero shot that
            // lands 4.0 in low at 100 yd gives inchToMoa(4.0, 100) ≈ 3.82 MOA of elevation. With
            // zeroRange 0 the bore stays level.
            if (zero != 0){
                TrajectoryOptions zeroed = copyOptions(options);
                zeroed.range = zero;
                zeroed.latitude = 0;
                zeroed.azimuth = 0;
                zeroed.useSpinDrift = false;
                zeroed.useAerodynamicJump = false;
                Trajectory zeroshot = trajectoryCalculate(zeroed);
                options.gunElevationAngleMinutes = inchToMoa(-zeroshot.drop, zero);
            }
            trajectory = trajectoryCalculate(options);
            // At range 0 the loop never runs and the inchToMoa/inchToMils calls divide by zero
            // yards, which gives NaN. These four values are forced to 0 instead.
            if (options.range==0){
                trajectory.dropMOA = 0;
                trajectory.windMOA = 0;
                trajectory.dropMils = 0;
                trajectory.windMils = 0;
            }
            return trajectory;
        }
        
        /// <summary>
        /// Per-shot inputs in the units the calculator expects: velocity in ft/s, bullet size in
        /// inches, weight in grains, temperature in °F, pressure in inHg, scopeHeight in inches,
        /// range and windStartRange in yards, windMph in mph and windDir in degrees. The wind
        /// arrays hold maxWindZone entries, and windCount says how many of them are in use.
        /// </summary>
        public class TrajectoryOptions
        {
            public string profileName = "Profile";
            public double azimuth;
            public double bulletDiameter = 0.308;
            public double bulletLength = 1.588;
            public double bulletWeight = 215;
            public double bc = 0.350;
            /// <summary>
            /// Accepted values are 1, 2, 4, 5, 6, 7 and 8; any other value falls back to the G7
            /// tables in trajectoryCalculate.
            /// </summary>
            public int dragCurve = 7;
            public double gunElevationAngleMinutes = 0.0;
            public double lookAngle;
            public double angle;
            public double humidity = 50;
            public double v0 = 2800f;
            public double pressure = 30f;
            /// <summary>
            /// A sign multiplier: it flips the direction of spin drift and aerodynamic jump.
            /// </summary>
            public int twistDirection = 1;
            public double twistRate = 10f;
            public bool useAerodynamicJump = false;
            public bool useCoriolis = false;
            public bool useSpinDrift = true;
            public bool useWindZones;
            public int zeroRange = 100;
            public int range = 1000;
            public double scopeHeight = 2.0f;
            public double temperature = 60f;
            public int   windCount = 0;
            public double latitude = 25;
            public double[] windMph = new double[maxWindZone];
            public double[] windDir = new double[maxWindZone];
            public double[] windStartRange = new double[maxWindZone];
            public int[] meterID = new int[maxWindZone];
        }
        public class Target{
            public string targetName = "Target";
            public int range = 100;
            public double angle;
            public double inclination = 0;
            public int stage = 0;
        }
        /// <summary>
        /// Results at the requested range: drop and wind in inches (feet × 12), velocity in ft/s,
        /// time in seconds, and the matching MOA and mil values.
        /// </summary>
        public class Trajectory{
            public int range;
            public double wind;
            public double drop;
            public double windMOA;
            public double dropMOA;
            public double windMils;
            public double dropMils;
            public double energy;
            public double velocity;
            public double time;
        }

        /// <summary>
        /// Linear interpolation between the two table points that bracket mach. The search starts
        /// at index 1 and stops at the last interval, so values outside the table are extrapolated
        /// from the nearest interval. Example with the G7 table: mach 0.96 falls between 0.95
        /// (0.2054) and 0.975 (0.2993); the slope is 3.756, which gives 0.2054 + 3.756 × 0.01 ≈
        /// 0.2430.
        /// </summary>
        public double interpolate(double mach, double[] machs, double[] dragCoefficients){
            int i = 1;
            // Locate interval w/ coefficient is in.
            for (; i + 1 < machs.Length; i++){
                if (mach < machs[i + 1]){
                    break;
                }
            }
            double slope = ((dragCoefficients[i + 1] - dragCoefficients[i])) / (machs[i + 1] - machs[i]);
            return dragCoefficients[i] + slope * (mach - machs[i]);    
        }

        /// <summary>
        /// Returns moist-air density in kg/m³ as the sum of the dry-air part (287.058) and the
        /// water-vapour part (461.495). Only ratios of two such results are used, so the unit
        /// cancels.
        /// </summary>
        public double airDensity(double pressure, double temperature, double relHumidity){
            if (relHumidity < 0)
                relHumidity = 0;
            if (relHumidity > 100)
                relHumidity = 100;
            double t_c = (temperature - 32) * 5.0 / 9;
            double t_k = t_c + 273.15;
            double exp = 7.5 * t_c / (t_c + 237.3);
            // The vapour pressure comes out in pascals: 6.1078 hPa × (RH / 100) × 100 Pa/hPa
            // reduces to 6.1078 × RH, with RH kept in percent.
            double p_v = 6.1078 * Math.Pow(10, exp) * relHumidity;
            // Multiplying inHg by 3386 gives pascals. Example: (29.92, 59, 0) gives t_k = 288.15
            // and p_v = 0, so 101309 / 82716 ≈ 1.2248.
            return (pressure * 3386 - p_v) / (287.058 * t_k) + p_v / (461.495 * t_k);
        }
        /// <summary>
        /// Example: sg 1.5 and a 1 s flight give 1.25 × 2.7 × 1 = 3.375.
        /// </summary>
        public double spinDrift(double sg, double tof){
            return 1.25 * (sg + 1.2) * Math.Pow(tof, 1.83);
        }
        /// <summary>
        /// Stability factor from calibers of twist and length. Example with the profile defaults
        /// (0.308 in, 1.588 in, 215 gr, 10 in twist, 2800 ft/s, altitude 0): ld ≈ 5.156, t ≈ 32.47,
        /// and 6450 / 4380 ≈ 1.47.
        /// </summary>
        public double sg(double bulletDiameter, double length, double grains, double velocity, double altitude, double twistRate){
            double ld = (length / bulletDiameter);
            double t = (twistRate / bulletDiameter);
            double velocityCorrection = 1.0;
            // Dividing by velocityCorrection at the end means the result is multiplied by
            // (v/2800)^(1/3) and by e^(0.00003158·altitude). A velocity or altitude of 0 skips its
            // factor rather than driving the result to zero.
            if(velocity != 0)
                velocityCorrection = velocityCorrection / Math.Pow((velocity / 2800), 0.3333);
            if (altitude != 0)
                velocityCorrection = velocityCorrection / Math.Pow(E, 0.00003158 * altitude);
            return 30 * grains / (Math.Pow(t, 2) * Math.Pow(bulletDiameter, 3) * ld * (1 + Math.Pow(ld, 2))) / velocityCorrection;
        
        }
        /// <summary>
        /// Altitude in feet, estimated from station pressure in inHg against 29.92 and the
        /// temperature in °F converted to kelvin. 3.28 converts meters to feet.
        /// </summary>
        public double altFromPressureAndTemperature(double pressure, double temperature){
            // At 29.92 inHg the ratio is 1 and the result is 0 ft; lower pressure gives a positive
            // altitude. Example: 25 inHg at 60 °F gives about 1544 m, which is about 5064 ft.
            return 3.28*((Math.Pow(29.92/pressure,0.19022256039566293) - 1)*((temperature - 32) * 5.0 / 9 + 273.15))/0.0065;
        }
        /// <summary>
        /// Isothermal barometric scaling: the result is referencePressure × exp(−M·g·h / (R·T)),
        /// with h converted from feet to meters. The output carries whatever unit the reference
        /// value has. Example: 1000 ft at 59 °F gives a factor of about 0.9645.
        /// </summary>
        public double pressureAtAlt(double altitude, double referencePressure, double temperature){
            double temperatureK = (temperature - 32) * 5.0 / 9 + 273.15;
            double M = 0.0289644;
            double g = 9.80665;
            double R0 = 8.3144598;
            
            double altitudeM = altitude / 3.2808;
            double P2 = referencePressure;
            double T2 = temperatureK;
            return P2 * Math.Exp(-(M * g * altitudeM) / (R0 * T2));
        }
        /// <summary>
        /// In trajectoryCalculate the wind argument is velocityWindY, the crosswind of the first
        /// wind zone in mph. The result is then scaled by twistDirection and by moaToInch(1,
        /// range).
        /// </summary>
        public double aerodynamicJump(double sg, double length, double wind){
            return (0.01 * sg - 0.0024 * length + 0.032) * -wind;    
        }

        /// <summary>
        /// The three wind arrays are cloned, so the zero shot can never alter the caller's wind
        /// data. Any field not assigned here keeps its TrajectoryOptions default in the copy.
        /// </summary>
        public TrajectoryOptions copyOptions(TrajectoryOptions options){
            TrajectoryOptions n = new TrajectoryOptions();
            n.zeroRange = options.zeroRange;
            n.latitude = options.latitude;
            n.azimuth = options.azimuth;
            n.bc = options.bc;
            n.bulletDiameter = options.bulletDiameter;
            n.bulletLength = options.bulletLength;
            n.bulletWeight = options.bulletWeight;
            n.dragCurve = options.dragCurve;
            n.gunElevationAngleMinutes = options.gunElevationAngleMinutes;
            n.humidity = options.humidity;
            n.lookAngle = options.lookAngle;
            n.pressure = options.pressure;
            n.range = options.range;
            n.scopeHeight = options.scopeHeight;
            n.temperature = options.temperature;
            n.twistDirection = options.twistDirection;
            n.twistRate = options.twistRate;
            n.useAerodynamicJump = options.useAerodynamicJump;
            n.useSpinDrift = options.useSpinDrift;
            n.v0 = options.v0;
            n.windCount = options.windCount;
            n.windMph = (double[])options.windMph.Clone();
            n.windDir = (double[])options.windDir.Clone();
            n.windStartRange = (double[])options.windStartRange.Clone();
            return n;
        }
        public Trajectory trajectoryCalculate(TrajectoryOptions options)
        {
            Trajectory aTrajectory = new Trajectory();
            
            double latitude = options.latitude;
            bool useCoriolis = options.useCoriolis;
            double azimuth = options.azimuth;
            
            double bc = options.bc;
            double bulletDiameter = options.bulletDiameter; // in
            double bulletLength = options.bulletLength; // in
            double bulletWeight = options.bulletWeight; // grn
            int dragCurve = options.dragCurve;
            // 3437.74677 is 180 × 60 / π, so dividing converts the elevation from minutes of angle
            // to radians.
            double gunElevationAngle = options.gunElevationAngleMinutes / 3437.74677;
            double humidity = options.humidity;
            double lookAngle = options.lookAngle;
            double pressure = options.pressure;
            int range = options.range;
            double scopeHeight = options.scopeHeight;
            double temperature = options.temperature;
            int twistDirection = options.twistDirection;
            double twistRate = options.twistRate;
            bool useAerodynamicJump = options.useAerodynamicJump;
            bool useSpinDrift = options.useSpinDrift;
            double v0 = options.v0;
            // The first zone's wind is used from the muzzle until the loop reaches a later zone's
            // start range.
            double windSpeed = options.windMph[0];
            double windAngle = options.windDir[0];
            // The standard reference is 29.92 inHg, 59 °F and dry air. Drag is scaled by
            // actual/standard density, so a ratio of 1 reproduces the table drag unchanged.
            double standardDensity = airDensity(29.92, 59.0, 0.0);
            double actualDensity = airDensity(pressure, temperature, humidity);
            double altitude = altFromPressureAndTemperature(pressure, temperature);
            //M_G1[], D_G1[] are global Mach and Drag coefficient vectors
            double[] machNumber;
            double[] dragCoefficient;

            switch (dragCurve)
            {
                case 1: // G1
                    machNumber = M_G1;
                    dragCoefficient = D_G1;
                    break;
                case 2: // G2
                    machNumber = M_G2;
                    dragCoefficient = D_G2;
                    break;
                case 4: // RA4
                    machNumber = M_RA4;
                    dragCoefficient = D_RA4;
                    break;
                case 5: // G5
                    machNumber = M_G5;
                    dragCoefficient = D_G5;
                    break;
                case 6: // G6
                    machNumber = M_G6;
                    dragCoefficient = D_G6;
                    break;
                case 7: // G7
                    machNumber = M_G7;
                    dragCoefficient = D_G7;
                    break;
                case 8: // G8
                    machNumber = M_G8;
                    dragCoefficient = D_G8;
                    break;
                default:
                    machNumber = M_G7;
                    dragCoefficient = D_G7;
                    break;
            }
            double densityRatio = actualDensity / standardDensity;

            // Adding π reverses the bearing, so velocityX is the cross component and velocityY the
            // along-range component, both in mph. 22/15 converts mph to ft/s. Example: 10 mph at
            // 0° gives velocityWindX ≈ −14.67 ft/s, which raises the airspeed (a headwind); at 90°
            // it gives velocityWindZ ≈ −14.67 ft/s and no range component.
            double velocityX = windSpeed * Math.Sin(degToRad(windAngle) + PI);
            double velocityY = windSpeed * Math.Cos(degToRad(windAngle) + PI);
            double velocityWindZ = 22f * (velocityX) / (15);
            double velocityWindX = 22f * (velocityY) / (15);
            double velocityWindY = velocityX;

            double sg = 1.5;            // Sg not calculated unless bulletWeight!=0 && bulletDiameter!=0 && bulletLength!=0 && twistRate!=0
            if (bulletWeight != 0 && bulletDiameter != 0 && bulletLength != 0 && twistRate != 0)
                sg = this.sg(bulletDiameter, bulletLength, bulletWeight, v0, altitude, twistRate);
            // 0.00014584 is twice EARTH_ROTATION_RATE. The factor scales the effective gravity by
            // latitude and azimuth; with useCoriolis off it stays 1.
            double coriolis = 1.0f;
            if (useCoriolis)
                coriolis = 1.0 - (0.00014584 * v0 / GRAVITY) * Math.Cos(degToRad(latitude)) * Math.Sin(degToRad(azimuth));
            double gravity = GRAVITY * coriolis;
            double groundVelocity = 0;
            double velocityZ = 0;
            // A nonzero look angle scales gravity by its cosine. groundVelocity holds g·sin, which
            // the corrector subtracts from the downrange acceleration.
            if (lookAngle != 0)
            {
                double c = Math.Cos(degToRad(lookAngle));
                gravity = GRAVITY * c * coriolis;
                double s = Math.Sin(degToRad(lookAngle));
                groundVelocity = GRAVITY * s;
            }
            // Range advances in 1-yard steps, while integration uses the matching 3 ft.
            double rangeStep = 1.0f;
            double stepFeet = rangeStep * 3;
            double currentRange = 0.0;
            double currentTime = 0.0f;
            double currentXVelocity = v0 * Math.Cos(gunElevationAngle);
            double currentYVelocity = v0 * Math.Sin(gunElevationAngle);
            double currentZVelocity = 0.0f;
            // The line of sight is the origin, so the bore starts scopeHeight below it, converted
            // from inches to feet.
            double currentDrop = 0.0f - scopeHeight / 12;
            double currentWindDrift = 0.0f;
            double yards = 1;
            double spinDrift = 0;
            if (useSpinDrift)
            {
                // A fixed amount is added to the lateral velocity on every step, with a sign
                // opposite to twistDirection. Example: sg 1.47 gives −(0.5349 × 1.47 + 0.642) ≈
                // −1.43 ft/s per yard when twistDirection is 1.
                spinDrift = -twistDirection * (0.5349 * sg + 0.642) * rangeStep;
            }
            // kCost is negative, so drag opposes the airspeed. Dividing each acceleration by the
            // downrange velocity turns dv/dt into dv/dx, which is why it is multiplied by stepFeet
            // below. This needs a downrange velocity that is not zero.
            double kCost = -2.08551E-04 * densityRatio / bc;
            double magV = Math.Sqrt(Math.Pow(currentXVelocity - velocityWindX, 2) + Math.Pow(currentYVelocity, 2) + Math.Pow(currentZVelocity - velocityWindZ, 2));
            double rt = ((temperature + 459.67) * Math.Exp(-0.000006015 * currentDrop) - 459.67);
            // The speed of sound comes from the temperature in °R. Example: 59 °F gives 518.67 °R
            // and 49.19 × 22.774 ≈ 1120 ft/s, so 2800 ft/s is about Mach 2.5.
            double sonicVelocity = 49.19 * Math.Sqrt(rt + 459.67);
            double mach = magV / sonicVelocity;
            double coefficient = interpolate(mach, machNumber, dragCoefficient);
            double kaccel = kCost * coefficient * magV * Math.Exp(-0.00003158 * currentDrop) / currentXVelocity;
            double accelerationX = kaccel * (currentXVelocity - velocityWindX);
            double accelerationY = kaccel * currentYVelocity - gravity / currentXVelocity;
            double accelerationZ = kaccel * (currentZVelocity - velocityWindZ);
            int winds = 0;
            // Each step advances one yard of range. currentRange counts yards, while stepFeet is
            // the matching 3 ft used as the integration step, so drop and drift build up in feet.
            while (currentRange < range)
            {
                // At most one zone is advanced per step. windStartRange must rise with the zone
                // index, or later zones are reached late or not at all. A windCount of 0 or 1
                // leaves zone 0 in force for the whole flight.
                if (winds < options.windCount-1 && currentRange >= options.windStartRange[winds+1])
                {
                    winds++;
                    windSpeed = options.windMph[winds];
                    windAngle = options.windDir[winds];
                    velocityX = windSpeed * Math.Sin(degToRad(windAngle) + PI);
                    velocityY = windSpeed * Math.Cos(degToRad(windAngle) + PI);
                    velocityWindZ = 22f * (velocityX) / (15);
                    velocityWindX = 22f * (velocityY) / (15);
                }
                // The height in feet along the sloped path sets the density for this step. At
                // height 0 the ratio equals actualDensity / standardDensity, the same as before
                // the loop.
                double elevation = currentRange * Math.Sin(degToRad(lookAngle)) * stepFeet + currentDrop;
                densityRatio = pressureAtAlt(elevation, actualDensity, temperature) / standardDensity;
                kCost = -2.08551E-04 * densityRatio / bc;
                currentRange += rangeStep;
                // The predictor is an Euler step that uses the start-of-step accelerations; the
                // corrector below refines it.
                double currentXVelocity2 = currentXVelocity + accelerationX * stepFeet;
                double currentYVelocity2 = currentYVelocity + accelerationY * stepFeet;
                double currentZVelocity2 = currentZVelocity + accelerationZ * stepFeet + spinDrift;
                magV = Math.Sqrt(Math.Pow(currentXVelocity2 - velocityWindX, 2) + Math.Pow(currentYVelocity2, 2) + Math.Pow(currentZVelocity2 - velocityWindZ, 2));
                int loop = 0;
                double loopEpsilon = 0.00001;
                double loopVariance;
                double accelerationX2, accelerationY2, accelerationZ2;
                // Predictor-corrector loop: the accelerations at the start and end of the step are
                // averaged, and this is repeated until speed changes by less than 1 part in
                // 100000. The loop runs at most 10 passes.
                do
                {
                    ++loop;
                    double LastMagV = magV;
                    rt = ((temperature + 459.67) * Math.Exp(-0.000006015 * currentDrop) - 459.67);
                    sonicVelocity = 49.19 * Math.Sqrt(rt + 459.67);
                    mach = magV / sonicVelocity;
                    coefficient = interpolate(mach, machNumber, dragCoefficient);
                    // The coefficient is evaluated at the predicted end-of-step speed, while the
                    // temperature and air-density terms still use the start-of-step drop.
                    double km = kCost * coefficient * magV * Math.Exp(-0.00003158 * currentDrop) / currentXVelocity2;
                    accelerationX2 = km * (currentXVelocity2 - velocityWindX) - groundVelocity / currentXVelocity2;
                    accelerationY2 = km * currentYVelocity2 - gravity / currentXVelocity2;
                    accelerationZ2 = km * (currentZVelocity2 - velocityWindZ) + velocityZ / currentXVelocity2;
                    // The start and end accelerations are averaged (trapezoidal rule) to give the
                    // end-of-step velocities.
                    currentXVelocity2 = currentXVelocity + 0.5f * (accelerationX + accelerationX2) * stepFeet;
                    currentYVelocity2 = currentYVelocity + 0.5f * (accelerationY + accelerationY2) * stepFeet;
                    currentZVelocity2 = currentZVelocity + 0.5f * (accelerationZ + accelerationZ2) * stepFeet;

                    magV = Math.Sqrt(Math.Pow(currentXVelocity2 - velocityWindX, 2) + Math.Pow(currentYVelocity2, 2) + Math.Pow(currentZVelocity2 - velocityWindZ, 2));
                    loopVariance = Math.Abs((magV - LastMagV) / magV);
                }while (loop<10 && loopVariance>loopEpsilon);
                // Drop and drift each gain the mean slope (vy/vx or vz/vx) times 3 ft. Time gains
                // 3 ft divided by the mean downrange speed. Example: 2800 and 2790 ft/s give 6 /
                // 5590 ≈ 0.00107 s.
                currentDrop += (currentYVelocity + currentYVelocity2) / (currentXVelocity + currentXVelocity2) * stepFeet;
                currentWindDrift += (currentZVelocity + currentZVelocity2) / (currentXVelocity + currentXVelocity2) * stepFeet;
                currentTime += 2.0f * stepFeet / (currentXVelocity + currentXVelocity2);
                currentXVelocity = currentXVelocity2;
                currentYVelocity = currentYVelocity2;
                currentZVelocity = currentZVelocity2;
                // The end-of-step accelerations become the next step's start values, so they need
                // no recomputation.
                accelerationX = accelerationX2;
                accelerationY = accelerationY2;
                accelerationZ = accelerationZ2;
                // Results are stored only on the step where the yards covered equal range.
                // For a range below 1 nothing is stored and drop, wind, velocity and time stay 0.
                if (yards == range)
                {
                    
                    aTrajectory.range = (int)yards;
                    aTrajectory.drop = currentDrop * 12;
                    aTrajectory.wind = currentWindDrift * 12;
                    aTrajectory.velocity = Math.Sqrt(currentXVelocity * currentXVelocity + currentYVelocity * currentYVelocity + currentZVelocity * currentZVelocity);
                    aTrajectory.time = currentTime;
                }
                yards += rangeStep;
            }
            // Energy follows from v² × grains / 450240. Example: 2000 ft/s with 215 gr gives
            // 4,000,000 × 215 / 450240 ≈ 1910.
            double velocitySqr = aTrajectory.velocity * aTrajectory.velocity;
            double energy = 0;
            if (bulletWeight != 0)
            {
                energy = velocitySqr * bulletWeight / 450240;
            }
            aTrajectory.energy = energy;
            double aerodynamicJump = 0;
            if (bulletLength != 0 && useAerodynamicJump)
            {
                 // The jump is treated as MOA and converted to inches at the shot range, then
                 // added to drop.
                 aerodynamicJump = this.aerodynamicJump(sg, bulletLength, velocityWindY) * twistDirection * moaToInch(1, range);
                aTrajectory.drop += aerodynamicJump;
            }
            // This runs whenever latitude is nonzero, whatever useCoriolis holds. The profile
            // default of 25 therefore applies it, and the zero shot avoids it by setting latitude
            // to 0. Example: 1000 yd, latitude 25° and 1.5 s of flight give 0.00007292 × 3000 ×
            // 0.4226 × 1.5 × 12 ≈ 1.66 in.
            if (latitude != 0)
            {
                double offset = EARTH_ROTATION_RATE * (range * 3) * Math.Sin(degToRad(latitude)) * aTrajectory.time * 12;
                if (!double.IsNaN(offset))
                {
                    aTrajectory.wind += offset;
                }
            }
            // At range 0 these divisions yield NaN; trajectory() then overwrites the four values
            // with 0.
            aTrajectory.windMOA = inchToMoa(aTrajectory.wind, range);
            aTrajectory.dropMOA = inchToMoa(aTrajectory.drop, range);
            aTrajectory.windMils = inchToMils(aTrajectory.wind, range);
            aTrajectory.dropMils = inchToMils(aTrajectory.drop, range);
            return aTrajectory;
        }
    }
}
