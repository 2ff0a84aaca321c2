/*
 * Holds one wind meter's state. Each UpdateWindData call applies the direction offset and blends
 * direction, speed and crosswind into exponentially smoothed values. It then appends a sample to a
 * 100000-entry circular history, which ExportHistory writes out as CSV. GetCalcWindDrift feeds the
 * smoothed direction and speed into the current ballistics profile and caches drift, drop and
 * velocity, so GetCalcDrop and GetCalcVelocity return values from the most recent GetCalcWindDrift
 * call. ClearMeter resets the live readings but leaves the history, direction offset and weight
 * factor as they are.
 */
using System;
using SkiaSharp;
using System.IO;
using System.Globalization;
using WindZero.Services;

namespace WindZero.Controls
{
    internal class WindMeter
    {
        private bool isactive;
        private bool status;
        private int windir;
        /// <summary>
        /// Smoothed direction in degrees, brought back into 0..360 after each update; windir holds
        /// this value rounded to an integer.
        /// </summary>
        private double fwindir;
        private double fwindspd;
        /// <summary>
        /// Crosswind component smoothed with data_filter; fxwindspd holds the same component
        /// smoothed with the separate filter factor instead.
        /// </summary>
        private double xwindspd;
        private double fxwindspd;
        private string wmsg;
        private int diroffset;
        private int rssi;
        private float battv;
        private DateTime utime;
        private BallisticsCalculator.TrajectoryOptions[] profiles;

        public bool Isactive
        {
            get
            {
                return isactive;
            }
            set
            {
                isactive = value;
            }
        }
        public bool Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }    
        
        private string mtrid = "";
        /// <summary>
        /// Multiplier the collection applies to this meter's speed and direction when it averages
        /// across meters; 1 leaves readings unchanged.
        /// </summary>
        private double weightfact = 1;
        
        /// <summary>
        /// Index of the newest history sample; -1 means nothing is saved yet, because SaveHistory
        /// increments the index before writing.
        /// </summary>
        public int CurrHistIndx = -1;
        private BallisticsCalculator bCalc = new();
        
        // Circular history buffer
        private const int MaxHist = 100000;
        /// <summary>
        /// Set once the buffer has wrapped, which tells ExportHistory that the entries after
        /// CurrHistIndx hold older samples.
        /// </summary>
        private bool WrapHistIndx;
        /// <summary>
        /// Array elements are variables, so SaveHistory's property assignments change the stored
        /// structs in place rather than copies of them.
        /// </summary>
        public wmPoint[] wmhist = new wmPoint[MaxHist];
        
        public struct wmPoint
        {
            public int dir {get; set;}
            public double spd {get; set;}
            public double aspd {get; set;}
            public DateTime ut {get; set;}
        }        
        
        private SKColor mskclr;
        private string mclr;
        private float wind_drift, drop, velocity;

        public WindMeter()
        {
            profiles = bCalc.getProfiles();
        }
        
        /// <summary>
        /// filter and data_filter are blend weights for the new sample: 1 takes the sample
        /// outright, 0 keeps the previous value, and values between give exponential smoothing.
        /// </summary>
        public void UpdateWindData(int wd, double wv, DateTime t,double filter,double data_filter)
        {
            wd = wd + diroffset;
            if (wd > 360) wd = wd - 360;

            // Moves the previous value by a full turn when the new reading lies across north, so
            // the blend goes the short way: with wd 10 and fwindir 350 the previous value becomes
            // -10, and a 0.5 blend gives 0 instead of 180.
            if (wd - fwindir < -270)
                fwindir = fwindir - 360;

            if (wd - fwindir > 270)
                fwindir = fwindir + 360;

            fwindir = data_filter * wd + (1 - data_filter) * fwindir;

            // The shift above can leave the blend negative or above 360, so it is brought back
            // into 0..360.
            if (fwindir < 0) fwindir = fwindir + 360;
            if (fwindir > 360) fwindir = fwindir - 360;
            // Decimal.Round rounds a half to the even integer, so 2.5 becomes 2 and 3.5 becomes 4.
            windir = (int)Decimal.Round((Decimal)fwindir);

            fwindspd = data_filter * wv + (1 - data_filter) * fwindspd;
            // The crosswind uses the unsmoothed direction; 0.01745329 converts degrees to radians,
            // so wind from 90 at 10 gives 10 and wind from 0 gives 0.
            double xv = Math.Sin(wd * 0.01745329) * wv;
            xwindspd = data_filter * xv + (1 - data_filter) * xwindspd;
            
            fxwindspd = filter * xv + (1 - filter) * fxwindspd;
            
            utime = t;
            status = true;
            
            // Save the current wind speed and direction every sample period
            SaveHistory();
        }
        
        public void ClearMeter()
        {
            mtrid = "";
            isactive = false;
            status = false;
            windir = 0;
            fwindir = 0;
            fwindspd = 0;
            xwindspd = 0;
            fxwindspd = 0;
            rssi = 0;
            battv = 0;
            utime = DateTime.Now;
        }

        public double GetFilteredWindSpeedDbl()
        {
            return fwindspd;
        }
        
        public int GetWindDir()
        {
            return windir;
        }
        public int GetFilteredWindDir()
        {
            return (int)fwindir;
        }
        
        public double GetAppWindSpeedDbl()
        {
            return xwindspd;
        }
        
        public double GetFilteredXwindSpeed()
        {
            return fxwindspd;
        }
        
        /// <summary>
        /// du 0 reports MOA and any other value mils, and the drift sign is flipped. The smoothed
        /// direction plus the profile angle and the smoothed speed go into the first wind slot of
        /// the current profile before the trajectory runs.
        /// </summary>
        public float GetCalcWindDrift(int du)
        {           
            int w = bCalc.getCurrentProfile();
            profiles[w].windDir[0] = fwindir + profiles[w].angle;
            profiles[w].windMph[0] = fwindspd;
            BallisticsCalculator.Trajectory t = bCalc.trajectory(profiles[w]);
            
            if (du == 0)
            {
                wind_drift = -(float)t.windMOA;
                drop = (float)t.dropMOA;
            }
            else
            {
                wind_drift = -(float)t.windMils;
                drop = (float)t.dropMils;                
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

        
        public void UpdateWmsg(string m)
        {
            // Removes every CRLF pair and then the outer white space; m must not be null.
            wmsg = m.Replace("\r\n", "").Trim();
        }

        public string GetWmsg()
        {
            return wmsg;
        }
        
        public string GetMeterID()
        {
            return mtrid;
        }
        
        public void SetMeterID(string mid)
        {
            mtrid = mid;
        }
        
        public int GetDirOffset()
        {
            return diroffset;
        }

        public void SetDirOffset(int doff)
        {
            diroffset = doff;
        }
        
        public double GetWgtFactor()
        {
            return weightfact;
        }

        public void SetWgtFactor(double wf)
        {
            weightfact = wf;
        }
        
        public int GetRSSI()
        {
            return rssi;
        }

        public void SetRSSI(int r)
        {
            rssi = r;
        }

        public float GetBattV()
        {
            return battv;
        }

        public void SetBattV(float v)
        {
            battv = v;
        }
               
        public DateTime GetUpdTime()
        {
            return utime;
        }

        public void SetUpdTime(DateTime t)
        {
            utime = t;
        }
        
        public SKColor GetMeterSKColor()
        {
            return mskclr;
        }
        
        public void SetMeterSKColor(SKColor mc)
        {
            mskclr = mc;
        }
        
        public string GetMeterColor()
        {
            return mclr;
        }
        
        public void SetMeterColor(string mc)
        {
            mclr = mc;
        }
        
        public void SetMeterColors(string mc, SKColor smc)
        {
            mclr = mc;
            mskclr = smc;
        }
        
        // Save the current wind speed and direction every sample period
        public void SaveHistory()
        {
            CurrHistIndx++;
            // At 100000 samples the index returns to 0 and the oldest entries are overwritten from
            // there.
            if (CurrHistIndx >= MaxHist)
            {
                CurrHistIndx = 0;
                WrapHistIndx = true;
            }
            wmhist[CurrHistIndx].dir = windir;
            wmhist[CurrHistIndx].spd = fwindspd;
            wmhist[CurrHistIndx].aspd = xwindspd;
            wmhist[CurrHistIndx].ut = utime;
        }
        
        /// <summary>
        /// Writes one CSV line per sample, in the form id,dir,spd,aspd,time, from oldest to newest,
        /// with a decimal point in any culture. When append is false, the file is overwritten.
        /// </summary>
        public void ExportHistory(string filename, bool append)
        {
            // Create a StreamWriter instance
            using (StreamWriter sw = new StreamWriter(filename, append))
            {
                // After a wrap, the part after the newest sample is the oldest, so it is written
                // first to keep time order.
                if (WrapHistIndx)
                {
                    for (int i = CurrHistIndx+1; i < MaxHist; i++)
                    {
                        // The timestamp uses the current culture's default format, unlike the
                        // speeds, which are formatted invariantly.
                        sw.WriteLine(mtrid + "," + wmhist[i].dir.ToString() + "," + String.Format(CultureInfo.InvariantCulture, "{0:0.00}",wmhist[i].spd) + "," + String.Format(CultureInfo.InvariantCulture, "{0:0.00}",wmhist[i].aspd) + "," + wmhist[i].ut.ToString());
                    }
                }
                // With no samples CurrHistIndx is -1, so nothing is written.
                for (int i = 0; i <= CurrHistIndx; i++)
                {
                    sw.WriteLine(mtrid + "," + wmhist[i].dir.ToString() + "," + String.Format(CultureInfo.InvariantCulture, "{0:0.00}",wmhist[i].spd) + "," + String.Format(CultureInfo.InvariantCulture, "{0:0.00}",wmhist[i].aspd) + "," + wmhist[i].ut.ToString());
                }
                sw.Close();
            }
        }
    }
}
