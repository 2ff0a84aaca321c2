/*
 * Coordinates three WindMeter slots and eight ActiveMeter records, with most state in static
 * fields so every instance shares the same meters, filter factors, unit setting and crosswind
 * history. AddMeter claims an active record and then the first meter slot with an empty id, and
 * FindMeter, FindMeterN and FindActiveMeter map ids back to indices. The averaging methods combine
 * meters that are both active and reporting. CalcWindDrift feeds those averages, or per-zone meter
 * readings, into the current ballistics profile. SaveAvgBracketHistory and the two MinMax methods
 * track recent extremes in a 10000-entry circular buffer, and AddMeters must run before any method
 * that touches the meter arrays.
 */
using System;
using SkiaSharp;
using System.Collections.Generic;
    using WindZero.Services;

namespace WindZero.Controls
{
    /// <summary>
    /// Tracks one meter id that has been seen: whether it holds a WindMeter slot, when it was last
    /// found, and a display state that starts as Hide.
    /// </summary>
    internal class ActiveMeter
    {
        private string mtrid = "";
        private DateTime utime;
        private bool subscribed;
        private string state = "Hide";
        
        public string Mtrid
        {
          get
            {
                return mtrid;
            }
            set
            {
                mtrid = value;
            }
        }       
 
        public DateTime Utime
        {
          get
            {
                return utime;
            }
            set
            {
                utime = value;
            }
        }       
        
        public bool Subscribed
        {
          get
            {
                return subscribed;
            }
            set
            {
                subscribed = value;
            }
        }        
        
        public string State
        {
          get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }
    }
    
    
    internal class WindMeterCollection
    {
        
        private const int MAX_MTR = 3;
        private const int MAX_ACTIVE_MTR = 8;
        /// <summary>
        /// Static, so all instances share the same three meters, which AddMeters creates.
        /// </summary>
        private static WindMeter[] windmeters;
        /// <summary>
        /// One-based display positions, filled as 1, 2, 3 by AddMeters.
        /// </summary>
        private static int[] display_order;
        
        private static string wmr_name;
        private static Guid wmr_guid;
        
        private static float wind_drift, drop, velocity;
        private static double filter;
        private static double data_filter;
        /// <summary>
        /// This flag is per instance while the arrays it guards are static, so a new instance's
        /// AddMeters creates fresh meter and active arrays for every instance.
        /// </summary>
        private bool init = false;
        
        private DateTime last_utime;
        
        private static int uom = 1;   // 1 = MPH, 2 = M/S
        
        public static int Uom
        {
            get
            {
                return uom;
            }
            set
            {
                uom = value;
            }
        }
        
        private static ActiveMeter[] activemeters;

        // Circular history buffer
        private const int MaxXwindHist = 10000;
        /// <summary>
        /// Index of the newest crosswind sample; it stays -1 until SaveAvgBracketHistory first
        /// runs, and until then both MinMax methods return without touching their arguments.
        /// </summary>
        private static int CurrXwindHistIndx = -1;
        private static bool WrapXwindHistIndx = false;
        private static axPoint[] xwindhist = new axPoint[MaxXwindHist];
        /// <summary>
        /// Span that the MinMax methods look over; half of it, rounded down, is how many earlier
        /// samples join the newest one.
        /// </summary>
        private static int maxminwindow = 1;
        
        private BallisticsCalculator bCalc = new();
        private BallisticsCalculator.TrajectoryOptions[] profiles;
        
        public struct axPoint
        {
            public double xspd {get; set;}
            public double drift {get; set;}
            public DateTime ut {get; set;}
        }        
        
        public WindMeterCollection()
        {
            profiles = bCalc.getProfiles();
        }
        
        public void AddMeters()
        {
            if (init) return;
            
            // Create our 3 meter controls
            windmeters = new WindMeter[MAX_MTR];
            windmeters[0] = new WindMeter();
            windmeters[1] = new WindMeter();
            windmeters[2] = new WindMeter();
            display_order = new int[MAX_MTR];
            for (int i = 0; i < MAX_MTR; i++) display_order[i] = i+1;
                
            activemeters = new ActiveMeter[MAX_ACTIVE_MTR];
            for (int i = 0; i < MAX_ACTIVE_MTR; i++) activemeters[i] = new ActiveMeter();  
            
            init = true;
        }
        
        public WindMeter[] GetWindMeterCollection()
        {
            return windmeters;
        }
        
        public int GetMaxWindMeterCount()
        {
            return MAX_MTR;
        }
        
        public ActiveMeter[] GetActiveMeterCollection()
        {
            return activemeters;
        }
        
        public int GetMaxActiveMeterCount()
        {
            return MAX_ACTIVE_MTR;
        }
        
        // Have to return reference so caller can modify them without creating a copy
        public ref int[] GetDisplayOrder()
        {
            // Through this reference the caller can also assign a whole new array, replacing the
            // shared field.
            return ref display_order;
        }
        
        public DateTime GetLastUtime()
        {
            return last_utime;
        } 
        
        public void SetLastUtime(DateTime t)
        {
            last_utime = t;
        }     
        
        public void SetWMRName(string n)
        {
            wmr_name = n;
        }
        
        public string GetWMRName()
        {
            return wmr_name;
        }  
        
        public Guid GetWMRGuid()
        {
            return wmr_guid;
        }  
        
        public void SetWMRGuid(Guid g)
        {
            wmr_guid = g;
        }  
        
        public void SetWMRGuid(string s)
        {
            // Guid.Parse throws FormatException on text that is not a GUID, and the stored value
            // is then left unchanged.
            wmr_guid = Guid.Parse(s);
        }  
        
        public void ClearWMRGuid()
        {
            wmr_guid = Guid.Empty;
        }         
        
        public void SetWindDrift(float n)
        {
            wind_drift = n;
        }
        
        public float GetWindDrift()
        {
            return wind_drift;
        }  
        
        public void SetFilter(double f)
        {
            filter = f;
        }
        
        public double GetFilter()
        {
            return filter;
        }  
        
        public void SetDataFilter(double f)
        {
            data_filter = f;
        }
        
        public double GetDataFilter()
        {
            return data_filter;
        }  
        
        public int GetMaxMeters()
        {
            return MAX_MTR;
        }
        
        public void SetUom(string u)
        {
            // Any text other than exactly M/S selects MPH.
            if (u == "M/S")
                Uom = 2;
            else
                Uom = 1;
        }
        
        public string GetUom()
        {
            if (Uom == 2)
            {
                return "M/S";
            }
            else 
            {
                return "MPH";
            }
        }
        
        public void SetMaxMinWindow(int bl)
        {
            maxminwindow = bl;
        }
        
        public int GetMaxMinWindow()
        {
            return maxminwindow;
        }
    
        public SKColor LookupSKColor(string cn)
        {
            // The table is rebuilt on each call.
            Dictionary<string, SKColor> xcolors = new()
            {
                {"Red", SKColors.Red},
                {"Green", SKColors.Green},
                {"Blue", SKColors.Blue},
                {"Fuchsia", SKColors.Fuchsia},
                {"Gray", SKColors.Gray},
                {"Aqua", SKColors.Aqua},
                {"Lime", SKColors.Lime},
                {"Gold", SKColors.Gold},
                {"Navy", SKColors.Navy},
                {"Olive", SKColors.Olive},
                {"Purple", SKColors.Purple},
                {"Yellow", SKColors.Yellow},
                {"Teal", SKColors.Teal}
            };
            // An unknown or differently cased name throws KeyNotFoundException.
            return xcolors[cn];
        }
        
        public double ConvertWindSpeed(double ws)
        {
            // Speeds are held in MPH; dividing by 2.2369 MPH per m/s turns 10 MPH into about 4.47
            // m/s.
            if (uom == 2)
                ws /= 2.2369;  
            return ws;
        }
        
        /// <summary>
        /// Each speed is multiplied by its meter's weight factor, but the sum is divided by the
        /// meter count rather than the weight total: speeds 10 and 10 with factors 1 and 1.2 give
        /// 11. Returns 0 when no meter is active and reporting.
        /// </summary>
        public double GetAvgFilteredSpeed()
        {
            double spd = 0;
            int count = 0;
            for (int i = 0; i < MAX_MTR; i++)
            {
                if (windmeters[i].Isactive && windmeters[i].Status)
                {
                    spd += windmeters[i].GetFilteredWindSpeedDbl() * windmeters[i].GetWgtFactor();
                    count++;
                }
            }
            if (count > 0)
                return spd / count;
            else
                return 0;
        }  
        
        /// <summary>
        /// Same weighting as GetAvgFilteredSpeed, applied to the crosswind smoothed with
        /// data_filter.
        /// </summary>
        public double GetAvgXwindSpeed()
        {
            double spd = 0;
            int count = 0;
            for (int i = 0; i < MAX_MTR; i++)
            {
                if (windmeters[i].Isactive && windmeters[i].Status)
                {
                    spd += windmeters[i].GetAppWindSpeedDbl() * windmeters[i].GetWgtFactor();
                    count++;
                }
            }
            if (count > 0)
                return spd / count;
            else
                return 0;
        }        
        
        /// <summary>
        /// Same weighting, applied to the crosswind smoothed with filter; SaveAvgBracketHistory
        /// records this value.
        /// </summary>
        public double GetAvgFilteredXwindSpeed()
        {
            double spd = 0;
            int count = 0;
            for (int i = 0; i < MAX_MTR; i++)
            {
                if (windmeters[i].Isactive && windmeters[i].Status)
                {
                    spd += windmeters[i].GetFilteredXwindSpeed() * windmeters[i].GetWgtFactor();
                    count++;
                }
            }
            if (count > 0)
                return spd / count;
            else
                return 0; 
        }   
        
        /// <summary>
        /// du 0 gives MOA and any other value mils. Both drift and drop have their signs flipped
        /// and are cached with velocity for GetCalcDrop, GetCalcVelocity and SaveAvgBracketHistory.
        /// </summary>
        public float CalcWindDrift(int du)
        {   
            int w = bCalc.getCurrentProfile();
            
            // If we have wind zones, use the parameters for each wind zone            
            if (profiles[w].useWindZones)
            {
                int count = 0;
                for (int i = 0; i < MAX_MTR; i++)
                {       
                    // Zone i takes the meter whose numeric id equals meterID[i]. The first id with
                    // no matching slot ends the list, and windCount records how many zones were
                    // filled.
                    int currindx = FindMeterN(profiles[w].meterID[i]);
                    if (currindx == -1) break;
                    count++;
                    profiles[w].windDir[i] = windmeters[currindx].GetFilteredWindDir() + profiles[w].angle;
                    profiles[w].windMph[i] = windmeters[currindx].GetFilteredWindSpeedDbl();
                }
                profiles[w].windCount = count;
            }
            else
            {
                // Without zones, a single averaged wind goes into slot 0, and windCount 0 marks
                // that case.
                profiles[w].windDir[0] = GetAvgFilteredDir() + profiles[w].angle;
                profiles[w].windMph[0] = GetAvgFilteredSpeed();
                profiles[w].windCount = 0;
            }
                       
            BallisticsCalculator.Trajectory t = bCalc.trajectory(profiles[w]);
                       
            if (du == 0)
            {
                wind_drift = -(float)t.windMOA;
                drop = -(float)t.dropMOA;
            }
            else
            {
                wind_drift = -(float)t.windMils;
                drop = -(float)t.dropMils;                
            }
            
            velocity = (float)t.velocity;
            
            return wind_drift;
        }
        
        public float GetCalcDrop()
        {
            return drop;
        }
        
        public float GetCalcVelocity()
        {
            return velocity;
        }

        /// <summary>
        /// Each direction is taken the short way round from the first one, so 350 and 10 give 0,
        /// not 180. Each term is truncated to an integer before the division.
        /// </summary>
        public int GetAvgDir()
        {
            int dir = 0;
            int avgdir;
            int count = 0;
            int first = 0;
            for (int i = 0; i < MAX_MTR; i++)
            {
                if (windmeters[i].Isactive && windmeters[i].Status)
                {
                    // The weight factor scales the direction itself, and the cast truncates the
                    // product.
                    int d = (int)(windmeters[i].GetWindDir() * windmeters[i].GetWgtFactor());
                    // Later directions are moved to within 180 of the first: first 350 and d 10
                    // give 350 + 200 - 180 = 370, so the sum 720 averages to 360 and the final
                    // step maps that to 0.
                    if (count == 0)
                        first = d;
                    else
                        d = first + (d - first + 540) % 360 - 180;
                    dir += d;
                    count++;
                }
            }
            // Adding 360 before the modulo lifts a small negative mean: first 5 and d 345 give d
            // -15, the mean -5, and the result 355.
            if (count > 0)
                avgdir = (dir / count + 360) % 360;
            else
                avgdir = 0;
            return avgdir;
        }  
        
        /// <summary>
        /// Same method as GetAvgDir, applied to each meter's truncated smoothed direction.
        /// </summary>
        public int GetAvgFilteredDir()
        {
            int dir = 0;
            int avgdir;
            int count = 0;
            int first = 0;
            for (int i = 0; i < MAX_MTR; i++)
            {
                if (windmeters[i].Isactive && windmeters[i].Status)
                {
                    int d = (int)(windmeters[i].GetFilteredWindDir() * windmeters[i].GetWgtFactor());
                    if (count == 0)
                        first = d;
                    else
                        d = first + (d - first + 540) % 360 - 180;
                    dir += d;
                    count++;
                }
            }
            if (count > 0)
                avgdir = (dir / count + 360) % 360;
            else
                avgdir = 0;
            return avgdir;
        }          
        
        public int FindMeter(string mtr)
        {
            if (mtr == "") return -1;
            for (int i = 0; i < MAX_MTR; i++)
            {
                if (windmeters[i].GetMeterID() == mtr)
                {                   
                    // A successful lookup also refreshes the matching active record's time to now.
                    int j = FindActiveMeter(mtr);
                    if (j >= 0)
                        activemeters[j].Utime = DateTime.Now;
                    return i;
                }
            }
            
            return -1;
        }

        public int FindMeterN(int mtr)
        {
            for (int i = 0; i < MAX_MTR; i++)
            {
                // Stops at the first empty slot, since AddMeter fills slots from the front; ids
                // must parse as integers or Int32.Parse throws.
                if (windmeters[i].GetMeterID() == "") return -1;
                if (Int32.Parse(windmeters[i].GetMeterID()) == mtr)
                {                   
                    return i;
                }
            }
            
            return -1;
        }       
        
        public int AddMeter(string mtr)
        {
            // A new id claims an active record first; if no meter slot is free, that record keeps
            // the id with Subscribed unset, so later calls for the id return -1.
            int j = FindActiveMeter(mtr);
            
            if (j == -1)
            {
                int k = AddActiveMeter(mtr);
                if (k >= 0)
                {
                    for (int i = 0; i < MAX_MTR; i++)
                    {
                        if (windmeters[i].GetMeterID() == "")
                        {
                            windmeters[i].SetMeterID(mtr);
                            activemeters[k].Mtrid = mtr;
                            activemeters[k].Subscribed = true;
                            activemeters[k].Utime = DateTime.Now;
                            return i;
                        }
                    }
                }
                return -1;
            }
            
            // A known id returns its slot only when subscribed, through FindMeter, which also
            // updates its time.
            if (activemeters[j].Subscribed)
            {
                int i = FindMeter(mtr);
                if (i != -1) return i;
            }
            
            return -1;
        }
        
        /// <summary>
        /// Clears readings and ids but leaves Subscribed, Utime and the display order as they are.
        /// </summary>
        public void ResetMeters()
        {
            for (int i = 0; i < MAX_MTR; i++)
            {
                windmeters[i].ClearMeter();
            }
            for (int i = 0; i < MAX_ACTIVE_MTR; i++)
            {
                activemeters[i].Mtrid = "";
            }
        }
        
        public int FindActiveMeter(string mtr)
        {
            if (mtr == "") return -1;
            for (int i = 0; i < MAX_ACTIVE_MTR; i++)
            {
                if (activemeters[i].Mtrid == mtr)
                {
                    return i;
                }
            }
            
            return -1;
        }
        
        /// <summary>
        /// Takes the first record with an empty id and returns -1 when all eight are in use.
        /// </summary>
        public int AddActiveMeter(string mtr)
        {
            for (int i = 0; i < MAX_ACTIVE_MTR; i++)
            {
                if (activemeters[i].Mtrid == "")
                {
                    activemeters[i].Mtrid = mtr;
                    return i;
                }
            }
            
            return -1;
        }
        
        public void SaveAvgBracketHistory()
        {
            // Same wrap scheme as WindMeter.SaveHistory, at 10000 entries.
            CurrXwindHistIndx++;
            if (CurrXwindHistIndx >= MaxXwindHist)
            {
                CurrXwindHistIndx = 0;
                WrapXwindHistIndx = true;
            }
            xwindhist[CurrXwindHistIndx].xspd = GetAvgFilteredXwindSpeed();
            // Stores the drift from the last CalcWindDrift or SetWindDrift call, so calling this
            // afterwards pairs the drift with the current crosswind.
            xwindhist[CurrXwindHistIndx].drift = wind_drift;
            xwindhist[CurrXwindHistIndx].ut = DateTime.Now;
        }

        public void FindAvgXwindMinMax(ref double min, ref double max)
        {
            if (CurrXwindHistIndx < 0) return;
            
            // With maxminwindow 10, w is 5 and the newest sample is compared with the five before
            // it; with 1, only the newest counts.
            int w = maxminwindow / 2;
            double maxxspd = xwindhist[CurrXwindHistIndx].xspd;
            double minxspd = xwindhist[CurrXwindHistIndx].xspd;
            int i = CurrXwindHistIndx-1;
            // A first sample at index 0 before any wrap has no predecessor, so w becomes 0.
            if (i < 0)
            {
                if (WrapXwindHistIndx)
                    i = MaxXwindHist - 1;
                else
                    w = 0;
            }
            for (int c = w-1; c >= 0; c--)
            {
                if (xwindhist[i].xspd > maxxspd)
                {
                    maxxspd = xwindhist[i].xspd;
                }
                if (xwindhist[i].xspd < minxspd)
                {
                    minxspd = xwindhist[i].xspd;
                }

                i--;
                // Before a wrap the walk stops after index 0; after a wrap it continues from the
                // end of the buffer.
                if (i < 0)
                {
                    if (WrapXwindHistIndx)
                    {
                        i = MaxXwindHist - 1;
                    }
                    else
                    {
                        break; // out of for loop
                    }
                }

            }            
            min = minxspd;
            max = maxxspd;
        }       
        
        /// <summary>
        /// Same window and wrap walk as FindAvgXwindMinMax, applied to the stored drift values.
        /// </summary>
        public void FindDriftMinMax(ref double min, ref double max)
        {
            if (CurrXwindHistIndx < 0) return;
            
            int w = maxminwindow / 2;
            double maxdrift = xwindhist[CurrXwindHistIndx].drift;
            double mindrift = xwindhist[CurrXwindHistIndx].drift;
            int i = CurrXwindHistIndx-1;
            if (i < 0)
            {
                if (WrapXwindHistIndx)
                    i = MaxXwindHist - 1;
                else
                    w = 0;
            }
            for (int c = w-1; c >= 0; c--)
            {
                if (xwindhist[i].drift > maxdrift)
                {
                    maxdrift = xwindhist[i].drift;
                }
                if (xwindhist[i].drift < mindrift)
                {
                    mindrift = xwindhist[i].drift;
                }

                i--;
                if (i < 0)
                {
                    if (WrapXwindHistIndx)
                    {
                        i = MaxXwindHist - 1;
                    }
                    else
                    {
                        break; // out of for loop
                    }
                }

            }            
            min = mindrift;
            max = maxdrift;
        }

    }
}
