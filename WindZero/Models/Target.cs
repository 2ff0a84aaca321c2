/*
 * Holds one target's name, distance, direction, slope and four drift values behind plain get/set
 * properties, and keeps a fixed set of six such targets. Values are stored as given, with no range
 * checks.
 */
namespace WindZero.Models
{
    class Target
    {
        private string name;
        private int distance;
        private int direction;
        private int slope;
        private double wdrift;
        private double sdrift;
        private double twdrift;
        private double fwdrift;

        public int Distance {  
            get { return distance;}
            set { distance = value; }
        }
        public string Name {  
            get { return name;} 
            set { name = value; } 
        }

        public int Direction {  
            get { return direction;} 
            set { direction = value; } 
        }

        public int Slope {  
            get { return slope;} 
            set { slope = value; } 
        }

        public double Wdrift 
        {   get{ return wdrift;}
            set{ wdrift = value;} 
        }

        public double Twdrift
        {
            get { return twdrift; }
            set { twdrift = value; }
        }

        public double Fwdrift
        {
            get { return fwdrift; }
            set { fwdrift = value; }
        }

        public double Sdrift
        {
            get { return sdrift; }
            set { sdrift = value; }
        }
    }

    class TargetList
    {
        /// <summary>
        /// Capacity used by the constructor; the Targets setter can still replace the array with
        /// one of any length.
        /// </summary>
        const int MAX_TARGETS = 6;
        Target[] targets;
        static string name;
        internal Target[] Targets { 
            get { return targets; }
            set { targets = value; }
        }

        public TargetList()
        {
            // Each slot gets a new Target, so indexes 0 to 5 hold objects after construction, with
            // numbers at 0 and the name null.
            targets= new Target[MAX_TARGETS];
            for (int i = 0; i < MAX_TARGETS; i++)
            {
                targets[i] = new Target();
            }
        }


    }
}
