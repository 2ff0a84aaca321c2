/*
 * Draws a scrolling multi-trace strip chart with SkiaSharp, keeping the plot in an off-screen
 * bitmap that is copied onto a canvas the caller supplies. Init must run first: it sizes the
 * bitmap from the canvas and creates bmcanvas, which Rescale, UpdateChartBitmap and DrawTrace all
 * draw into. Each UpdateChart call redraws the margins and the whole bitmap when update is set. It
 * then adds one segment per enabled trace at xpos, and copies either the whole bitmap or only the
 * new column to the screen. Samples advance right to left, and on reaching the left edge the
 * content shifts right by half the plot width.
 */
using SkiaSharp;
using System;

namespace WindZero.Controls
{
    class StripChart
    {


        /// <summary>
        /// Canvas size, and plot size after the margins; the bitmap is chrtwid wide and chrthgt +
        /// btmrgn tall, and the extra strip holds the time labels.
        /// </summary>
        int cnvswid;
        int chrtwid;
        int cnvshgt;
        int chrthgt;
        /// <summary>
        /// Pixel margins: the left and top ones place the bitmap on the canvas, and the bottom one
        /// is the time-label strip.
        /// </summary>
        int lftmrgn = 60;
        int tpmrgn = 25;
        int btmrgn = 35;
        SKPaint paint = new SKPaint();
        /// <summary>
        /// Set once Init has run; while it is true, Init returns at once.
        /// </summary>
        public bool init;
        /// <summary>
        /// Set by UpdateChartBitmap when a time tick is drawn or the bitmap is shifted, so
        /// UpdateChart copies the whole bitmap instead of one column; cleared after that copy.
        /// </summary>
        bool time_updated;
        bool chrt_stepped;
        /// <summary>
        /// Minute of the last time tick; a new tick is due once tick_inc minutes have passed.
        /// </summary>
        int last_umin;
        int tick_inc = 2;
        int textsize = 25;


        public SKColor bg_clr;
        public SKColor[] line_clr = new SKColor[4];

        public string title = "Title";
        /// <summary>
        /// Pixel row of each trace's previous sample, which DrawTrace joins to the new one; it
        /// starts at 0, the top row.
        /// </summary>
        public int[] yold = new int[4];
        

        public int nlines;
        public int ymin;
        public int ymax;
        /// <summary>
        /// Value of the horizontal reference line and the middle label; Rescale sets it to the
        /// integer midpoint of the range.
        /// </summary>
        public int limit;
        public int type;

        /// <summary>
        /// Bitmap column for the next sample; it starts at chrtwid - 1 and drops by xdelta on each
        /// update.
        /// </summary>
        int xpos;
        public bool update = true;
        /// <summary>
        /// Scroll distance, half the plot width, used when xpos goes below 0.
        /// </summary>
        int xstep;

        int xdelta = 2;
        int CompassType = 2;
        int LinearType = 1;

        /// <summary>
        /// Screen position of the bitmap's top-left corner, which is the left and top margins.
        /// </summary>
        SKPoint chrtUL;
        SKBitmap bmchrt;
        SKCanvas bmcanvas;

        /// <summary>
        /// 0 labels the axis with ymax, ymin and limit; any other value uses R and L side labels.
        /// </summary>
        public int ylbltype;


        public StripChart()
		{
        }

        /// <summary>
        /// limit, ymin and ymax must be set before this call, and ymax must differ from ymin.
        /// Example: an 800x400 canvas gives chrtwid 740, chrthgt 340, xstep 370, text size 30 and a
        /// 740x375 bitmap.
        /// </summary>
        public void Init(SKCanvas canvas, SKImageInfo info)
		{

		    if (init) return;
            cnvswid = info.Width;
            cnvshgt = info.Height;
            chrtwid = info.Width - lftmrgn;
            chrthgt = info.Height - tpmrgn - btmrgn;
            xstep = chrtwid / 2;
            chrtUL.X = lftmrgn;
            chrtUL.Y = tpmrgn;

            if (cnvshgt < 250)
                textsize = 18;
            else if (cnvshgt < 350)
                textsize = 25;
            else
                textsize = 30;
            
            xpos = chrtwid - 1;
            paint.Style = SKPaintStyle.Fill;
            paint.Color = SKColors.WhiteSmoke;
            paint.StrokeWidth = 3;
            paint.TextSize = textsize;

			bmchrt = new SKBitmap(chrtwid, chrthgt+btmrgn, false);
  			bmcanvas = new SKCanvas(bmchrt);
            SKRect r = new SKRect(0,0,chrtwid,chrthgt);
            bmcanvas.DrawRect(r, paint);
            paint.Color = SKColors.White;
            r = new SKRect(0, chrthgt, chrtwid, chrthgt + btmrgn);
   
            bmcanvas.DrawRect(r, paint);  
            // Reference row: with ymin 0, ymax 40, limit 20 and chrthgt 340, the row is 340 -
            // 0.5*340 = 170, halfway down; larger values map higher.
            int yb = (int)(chrthgt - (((float)(limit - ymin) / (float)(ymax - ymin)) * (chrthgt)));
            paint.Color = SKColors.LightGray;
            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = 2;
            bmcanvas.DrawLine(0, yb, chrtwid, yb, paint);

      
            canvas.DrawBitmap(bmchrt, chrtUL.X, chrtUL.Y);

            // Seeds the tick check, so the first time label appears tick_inc minutes after Init.
            last_umin = DateTime.Now.Minute;
           
            init = true;
        }

        /// <summary>
        /// Needs Init first for bmcanvas. It clears the bitmap and restarts at the right edge, so
        /// earlier traces are lost, and update makes the next UpdateChart redraw the labels.
        /// Example: ymn -10 and ymx 25 give limit (35/2) + -10 = 7.
        /// </summary>
        public void Rescale(int ymn, int ymx)
        {
            ymin = ymn;
            ymax = ymx;
            limit = ((ymax - ymin) / 2) + ymin;

            xpos = chrtwid - 1;
            paint.Style = SKPaintStyle.Fill;
            paint.Color = SKColors.WhiteSmoke;
            SKRect r = new SKRect(0, 0, chrtwid, chrthgt);
            bmcanvas.DrawRect(r, paint);
            paint.Color = SKColors.White;
            r = new SKRect(0, chrthgt, chrtwid , chrthgt + btmrgn);
            bmcanvas.DrawRect(r, paint);
            int yb = (int)(chrthgt - (((float)(limit - ymin) / (float)(ymax - ymin)) * (chrthgt)));
            paint.Color = SKColors.LightGray;
            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = 2;
            bmcanvas.DrawLine(0, yb, chrtwid, yb, paint);
            update = true;
        }

        /// <summary>
        /// Paints over the left and top margins, then writes the max, min and reference labels with
        /// 10-pixel ticks at their rows. With ylbltype not 0 and a range of -30..30, the labels
        /// read 30R, 30L and 0.
        /// </summary>
        public void DrawLabels(SKCanvas scanvas)
        {
            paint.Color = SKColors.White;
            paint.Style = SKPaintStyle.Fill;
            paint.TextSize = textsize;
            scanvas.DrawRect(0, 0, lftmrgn, cnvshgt, paint);
            scanvas.DrawRect(0, 0, cnvswid, tpmrgn, paint);
            paint.Color = SKColors.SteelBlue;
            int yc = (int)(chrthgt - (((float)(limit - ymin) / (float)(ymax - ymin)) * (chrthgt)));
            string yMxstr, yMnstr, yMdlstr;
            if (ylbltype == 0)
			{
                yMxstr = string.Format("{0}", ymax);
                yMnstr = string.Format("{0}", ymin);
                yMdlstr = string.Format("{0}", limit);

            }
			else
			{
                yMxstr = string.Format("{0}", ymax) + "R";
                yMnstr = string.Format("{0}", -ymin) + "L";
                yMdlstr = string.Format("{0}", 0);
            }
            // The +6 lowers each baseline so the text sits near its tick.
            scanvas.DrawText(yMxstr, 2, chrtUL.Y + 6, paint);
            scanvas.DrawText(yMnstr, 2, chrtUL.Y + chrthgt + 6, paint);
            scanvas.DrawText(yMdlstr, 2, chrtUL.Y + yc + 6, paint);
            SKRect r = new SKRect() ;
            paint.MeasureText(title, ref r);
            // Centred on the middle of the plot width, measured from the canvas edge, with the
            // baseline at y 22 inside the top margin.
            scanvas.DrawText(title, (chrtwid/2) -(r.Width /2),22 , paint);
            
            scanvas.DrawLine(chrtUL.X - 10, chrtUL.Y, chrtUL.X, chrtUL.Y, paint);
            scanvas.DrawLine(chrtUL.X - 10, chrtUL.Y + chrthgt, chrtUL.X, chrtUL.Y + chrthgt, paint);
            scanvas.DrawLine(chrtUL.X - 10, chrtUL.Y + yc, chrtUL.X, chrtUL.Y + yc, paint);
        }

        public void Update()
		{
            update = true;
		}
        public void SetStepSize(int ss)
        {
            xdelta = ss;
		}

        public void DrawBackground(SKCanvas canvas)
        {
            canvas.DrawBitmap(bmchrt, chrtUL.X, chrtUL.Y);
        }



        /// <summary>
        /// status needs at least y.Length entries; a trace whose status is false gets no segment
        /// for this step.
        /// </summary>
        public void UpdateChart(SKCanvas canvas, double[] y, bool[] status)
        {

			if (update)
			{
                DrawLabels(canvas);
                DrawBackground(canvas);
                update = false;
			}

            UpdateChartBitmap(y, status);

            if (time_updated || chrt_stepped)
			{
                canvas.DrawBitmap(bmchrt, chrtUL.X, chrtUL.Y);
                time_updated = false;
                chrt_stepped = false;
			}
            else
            { 
                // xpos was already moved left, so xpos + xdelta is the column just drawn. Example:
                // xpos 739 becomes 737 with xdelta 2, which copies bitmap columns 739..741 to
                // screen x 799..801.
                SKRect src = new SKRect(xpos + xdelta, 0, xpos + xdelta + xdelta, chrthgt+btmrgn);
                SKRect dst = new SKRect(xpos + chrtUL.X + xdelta, chrtUL.Y, (xpos + chrtUL.X + xdelta + xdelta), chrthgt + chrtUL.Y + btmrgn);
                canvas.DrawBitmap(bmchrt, src, dst);
            }

        }

        /// <summary>
        /// Draws a gridline and time label when due, then one segment per enabled trace, then moves
        /// xpos left and scrolls if it passes the edge.
        /// </summary>
        public void UpdateChartBitmap(double[] y, bool[] status)
        {
            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = 2;
            SKRect src, dst;
            DateTime date1 = DateTime.Now;
            int xx;
            xx = date1.Minute - last_umin;
            // Wraps across the hour: a last tick at minute 58 and now minute 1 give -57 + 60 = 3,
            // which is enough for a tick.
            if (xx < 0) xx += 60;
            if (xx >= tick_inc)
			{
                paint.Color = SKColors.LightGray;
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = 2;
                bmcanvas.DrawLine(xpos, 0, xpos, chrthgt + btmrgn, paint);
                string tmstr = date1.ToString("H:mm");
                paint.Color = SKColors.SteelBlue;
                paint.IsStroke = false;
                paint.TextSize = textsize;
                bmcanvas.DrawText(tmstr, xpos + 5, chrthgt + 22, paint);
                last_umin = date1.Minute;
                time_updated = true;
			}

            for (int i = 0; i < y.Length; i++)
            {
                if (status[i])
                    DrawTrace(y[i],i);
            }
            xpos -= xdelta;
            // The left part (0 to chrtwid - xstep) is copied onto the right half, then cleared,
            // and its reference line redrawn; drawing resumes at xstep. With chrtwid 740, columns
            // 0..370 move to 370..740.
            if (xpos < 0)
            {
                SKCanvas scvs = new SKCanvas(bmchrt);
                src = new SKRect(0, 0, chrtwid - xstep, chrthgt + btmrgn);
                dst = new SKRect(xstep, 0, chrtwid, chrthgt + btmrgn);
                scvs.DrawBitmap(bmchrt, src, dst);

                paint.Color = SKColors.WhiteSmoke;
                paint.Style = SKPaintStyle.Fill;
                src = new SKRect(0, 0, chrtwid - xstep, chrthgt);
                bmcanvas.DrawRect(src, paint);
                paint.Color = SKColors.White;
                src = new SKRect(0, chrthgt, chrtwid - xstep, chrthgt + btmrgn);
                bmcanvas.DrawRect(src, paint);
                int yb = (int)(chrthgt - (((float)(limit - ymin) / (float)(ymax - ymin)) * (chrthgt)));
                paint.Color = SKColors.LightGray;
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = 2;
                bmcanvas.DrawLine(0, yb, xstep, yb, paint);
                xpos = xstep;
                scvs.Dispose();
                chrt_stepped = true;
            }

        }

        /// <summary>
        /// Clamps the value to ymin..ymax, then draws from the new row at xpos to the previous row
        /// at xpos + xdelta, where the previous sample was drawn.
        /// </summary>
        void DrawTrace(double y,int n)
        {
            //center 180 over
            if (type == CompassType)
            {
                // For compass charts with a negative minimum, values above 180 wrap to negative,
                // e.g. 350 becomes -10, so readings on either side of 0 plot next to each other.
                if (ymin < 0)
                {
                    if (y > 180)
                        y -= 360;
                }
            }
            if (y > ymax) y = ymax;
            if (y < ymin) y = ymin;
            int yc = (int)(chrthgt - (((float)(y - ymin) / (float)(ymax - ymin)) * (chrthgt)));
            paint.Color = line_clr[n];
            bmcanvas.DrawLine(xpos, yc, xpos + xdelta, yold[n], paint);
            yold[n] = yc;

        }
    }
}
