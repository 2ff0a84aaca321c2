/*
 * Draws a horizontal chart of several wind readings, one row per reading: the centre line is zero,
 * positions left of it are labelled L and right of it R, and each end of the axis is ymax. Init
 * sizes the layout from the canvas and builds three reusable shapes, a hexagonal value marker and
 * two brackets for the ends of a range. DrawBackground paints the plot area and axis labels.
 * UpdateMarker redraws each row by first painting over the previously drawn positions in the plot
 * colour and then drawing the new ones, so it relies on earlier drawing staying on the canvas. The
 * expected order is Init, then UpdateBkgd, then repeated UpdateMarker calls, with ymax and mrkrclr
 * set by the caller before drawing.
 */
using System;
using SkiaSharp;


using Xamarin.Essentials;


namespace WindZero.Controls
{
    class WindBarChart
    {
        /// <summary>
        /// Set true once Init has built the layout and shapes; inside UpdateMarker the bool[]
        /// parameter of the same name hides this field.
        /// </summary>
        public bool init = false;
        /// <summary>
        /// Set by UpdateBkgd and cleared by the next UpdateMarker once it has repainted the
        /// background; it starts false, so no background appears until UpdateBkgd or DrawBackground
        /// is called.
        /// </summary>
        bool updatebkg = false;
        /// <summary>
        /// Full-scale value at either end of the axis; it is both the end label and the divisor for
        /// every marker position, so it has to be nonzero before drawing.
        /// </summary>
        public int ymax;

        int nmrkrs = 4;
        /// <summary>
        /// p is the hexagonal value marker, and rmp and lmp are the brackets drawn at the minimum
        /// and maximum; their X coordinates are absolute around the chart centre and their Y
        /// coordinates relative to a row centre, so drawing translates by the value offset and the
        /// row's Y.
        /// </summary>
        SKPath p;
        SKPath rmp, lmp;

        /// <summary>
        /// Never assigned in this class, so it stays zero and the plot area starts at the top of
        /// the canvas.
        /// </summary>
        int tpmrgn;
        int sidemrgn = 20;
        int mrkrwid;
        int mrkrht;
        int btmrgn = 35;
        /// <summary>
        /// Upper-left corner and centre of the plot area in canvas pixels.
        /// </summary>
        SKPoint chrtcntr, chrtUL;
        int chrtwid, chrthgt;
        int tickhgt = 10;
        /// <summary>
        /// Vertical distance between row centres.
        /// </summary>
        int mrkrspcng;

        /// <summary>
        /// Per-row colour, used for both the outlined second-value marker and the filled
        /// current-value marker.
        /// </summary>
        public SKColor[] mrkrclr;
        /// <summary>
        /// Last drawn positions per row, kept so the next UpdateMarker can paint over them: mrkrval
        /// for the current value, fmrkrval for the second value, maxmrkr and minmrkr for the range
        /// ends.
        /// </summary>
        double[] mrkrval;
        double[] fmrkrval;
        double[] maxmrkr;
        double[] minmrkr;
        SKPaint paint = new SKPaint();
        /// <summary>
        /// Scratch corner list that Init reuses to build each of the three shapes in turn.
        /// </summary>
        SKPoint[] x = new SKPoint[7];

        /// <summary>
        /// Label text size; Init replaces this starting value with 15 times the display density.
        /// </summary>
        int mrkrtext = 40;
        /// <summary>
        /// Half-thickness of a bracket's vertical bar, in pixels.
        /// </summary>
        int thck = 2;

        double sdensity, sheight, swidth;

        public string title = "Apparent Wind Speed";

        public WindBarChart()
        {
            mrkrclr = new SKColor[nmrkrs];
            mrkrval = new double[nmrkrs];
            fmrkrval = new double[nmrkrs];
            maxmrkr = new double[nmrkrs];
            minmrkr = new double[nmrkrs];
        }

        /// <summary>
        /// The arrays get at least four slots even when nm is smaller, but nmrkrs is then set to
        /// nm, so only nm rows are laid out and drawn.
        /// </summary>
        public WindBarChart(Int32 nm)
        {
            nmrkrs = Math.Max(nm, nmrkrs);
            mrkrclr = new SKColor[nmrkrs];
            mrkrval = new double[nmrkrs];
            fmrkrval = new double[nmrkrs];
            maxmrkr = new double[nmrkrs];
            minmrkr = new double[nmrkrs];
            nmrkrs = nm;
        }

        /// <summary>
        /// Lays out the chart for a canvas of size i, builds the shapes and zeroes the stored
        /// positions. Example with a 440 by 400 canvas and four rows: chrtwid 400, chrthgt 400, row
        /// spacing 100, marker height (400/5)*1.5 = 120, marker width 42.
        /// </summary>
        public void Init(SKImageInfo i)
        {
            DisplayInfo info = DeviceDisplay.MainDisplayInfo;
            swidth = info.Width;
            sheight = info.Height;
            sdensity = info.Density;
            chrtwid = i.Width - sidemrgn * 2;
            chrthgt = i.Height - tpmrgn - btmrgn;

            chrtUL.X = sidemrgn;
            chrtUL.Y = tpmrgn;

            chrtcntr.X = chrtwid / 2 + sidemrgn;
            chrtcntr.Y = chrthgt / 2 + tpmrgn;

            mrkrspcng = chrthgt / (nmrkrs);
            // With four rows and chrthgt 400 the marker is 120 tall against a row spacing of 100,
            // so it reaches 10 pixels into each neighbouring slot.
            mrkrht = (Int32)((chrthgt / (nmrkrs + 1)) * 1.5);
            mrkrwid = (Int32)(mrkrht * 0.35);
            mrkrtext = (Int32)(15 * sdensity);

            // The hexagon's straight sides run from -lowr to +lowr around the row centre, ±20 for
            // a 120-pixel marker.
            Int32 lowr = mrkrht / 6;

            // Hexagon marker with pointed top and bottom at ±mrkrht/2 and straight sides mrkrwid/2
            // either side of the chart centre; x[6] repeats the start point.
            x[0].X = chrtcntr.X;
            x[0].Y = -(mrkrht / 2);
            x[6] = x[0];
            x[1].X = chrtcntr.X + mrkrwid / 2;
            x[1].Y = -lowr;
            x[2].X = chrtcntr.X + mrkrwid / 2;
            x[2].Y = lowr;
            x[3].X = chrtcntr.X;
            x[3].Y = mrkrht / 2;
            x[4].X = chrtcntr.X - mrkrwid / 2;
            x[4].Y = lowr;
            x[5].X = chrtcntr.X - mrkrwid / 2;
            x[5].Y = -lowr;

            // With max and min both zero, the first UpdateMarker skips the range erase.
            for (Int32 m = 0; m < nmrkrs; m++)
            {
                mrkrval[m] = 0;
                maxmrkr[m] = 0;
                minmrkr[m] = 0;
            }

            init = true;
            p = new SKPath();
            p.FillType = SKPathFillType.EvenOdd;
            p.MoveTo(x[0]);
            p.LineTo(x[1]);
            p.LineTo(x[2]);
            p.LineTo(x[3]);
            p.LineTo(x[4]);
            p.LineTo(x[5]);
            p.LineTo(x[6]);
            p.Close();

            // dy and dx size the bracket's angled ends; for a 120-pixel marker dy is 6 and dx is
            // 12.
            Int32 dy = mrkrht / 20;
            Int32 dx = mrkrht / 10;

            // Minimum bracket: a bar 2*thck wide at the centre whose ends flare right by dx, so it
            // faces into the range it bounds.
            x[0].X = chrtcntr.X - thck;
            x[0].Y = -(mrkrht / 2);
            x[6] = x[0];
            x[1].X = chrtcntr.X - thck;
            x[1].Y = mrkrht / 2;
            x[2].X = chrtcntr.X + dx;
            x[2].Y = mrkrht / 2;
            x[3].X = chrtcntr.X + thck;
            x[3].Y = mrkrht / 2 - dy * 2;
            x[4].X = chrtcntr.X + thck;
            x[4].Y = -(mrkrht / 2) + dy * 2;
            x[5].X = chrtcntr.X + dx;
            x[5].Y = -(mrkrht / 2);
            rmp = new SKPath();
            rmp.FillType = SKPathFillType.EvenOdd;
            rmp.MoveTo(x[0]);
            rmp.LineTo(x[1]);
            rmp.LineTo(x[2]);
            rmp.LineTo(x[3]);
            rmp.LineTo(x[4]);
            rmp.LineTo(x[5]);
            rmp.LineTo(x[6]);
            rmp.Close();

            // Maximum bracket: the mirror image, flaring left, so the two brackets enclose the
            // range between them.
            x[0].X = chrtcntr.X + thck;
            x[0].Y = -(mrkrht / 2);
            x[6] = x[0];
            x[1].X = chrtcntr.X + thck;
            x[1].Y = mrkrht / 2;
            x[2].X = chrtcntr.X - dx;
            x[2].Y = mrkrht / 2;
            x[3].X = chrtcntr.X - thck;
            x[3].Y = mrkrht / 2 - dy * 2;
            x[4].X = chrtcntr.X - thck;
            x[4].Y = -(mrkrht / 2) + dy * 2;
            x[5].X = chrtcntr.X - dx;
            x[5].Y = -(mrkrht / 2);
            lmp = new SKPath();
            lmp.FillType = SKPathFillType.EvenOdd;
            lmp.MoveTo(x[0]);
            lmp.LineTo(x[1]);
            lmp.LineTo(x[2]);
            lmp.LineTo(x[3]);
            lmp.LineTo(x[4]);
            lmp.LineTo(x[5]);
            lmp.LineTo(x[6]);
            lmp.Close();
        }

        /// <summary>
        /// Only marks the background for repainting; the repaint happens inside the next
        /// UpdateMarker, on that call's canvas.
        /// </summary>
        public void UpdateBkgd()
        {
            updatebkg = true;
        }

        /// <summary>
        /// Paints the plot area, the white label strip under it, the border, five ticks at the left
        /// edge, quarter points, centre and right edge, the centre line, and the labels ymax L,
        /// ymax/2 L, 0, ymax/2 R and ymax R from left to right. With ymax 10 the end labels read
        /// "10.0 L" and "10.0 R"; the outer two align to the plot edges and the inner three centre
        /// on their ticks.
        /// </summary>
        public void DrawBackground(SKCanvas canvas)
        {
            SKRect area;

            paint.Style = SKPaintStyle.Fill;
            paint.Color = SKColors.WhiteSmoke;
            area = new SKRect(chrtUL.X, chrtUL.Y, chrtUL.X + chrtwid, chrtUL.Y + chrthgt);

            canvas.DrawRect(area, paint);

            // The label strip spans the full canvas width, side margins included, below the plot
            // area.
            SKRect lbl = new SKRect(0, chrtUL.Y + chrthgt, chrtwid + sidemrgn + sidemrgn, chrtUL.Y + chrthgt + btmrgn);
            paint.Color = SKColors.White;
            canvas.DrawRect(lbl, paint);

            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = 3;
            paint.Color = SKColors.SteelBlue;
            canvas.DrawRect(area, paint);

            paint.Color = SKColors.SteelBlue;

            Int32 q1 = chrtwid / 4;
            SKRect r;
            string txt;

            canvas.DrawLine(chrtUL.X, chrtUL.Y + chrthgt, chrtUL.X, chrtUL.Y + chrthgt + tickhgt, paint);
            canvas.DrawLine(chrtUL.X + q1, chrtUL.Y + chrthgt, chrtUL.X + q1, chrtUL.Y + chrthgt + tickhgt, paint);
            canvas.DrawLine(chrtcntr.X, chrtUL.Y + chrthgt, chrtcntr.X, chrtUL.Y + chrthgt + tickhgt, paint);
            canvas.DrawLine(chrtcntr.X + q1, chrtUL.Y + chrthgt, chrtcntr.X + q1, chrtUL.Y + chrthgt + tickhgt, paint);
            canvas.DrawLine(chrtUL.X + chrtwid, chrtUL.Y + chrthgt, chrtUL.X + chrtwid, chrtUL.Y + chrthgt + tickhgt, paint);

            paint.StrokeWidth = 2;

            canvas.DrawLine(chrtcntr.X, chrtUL.Y, chrtcntr.X, chrtUL.Y + chrthgt, paint);

            paint.TextSize = 24;
            paint.StrokeWidth = 2;
            // Setting IsStroke to false switches the style back to fill, which the labels need
            // after the stroked border and ticks.
            paint.IsStroke = false;
            r = new SKRect();
            // ymax is an int, so this format always ends in .0.
            txt = string.Format("{0:0.0}", ymax) + " L";
            paint.MeasureText(txt, ref r);
            Int32 x_pos = (Int32)chrtUL.X;
            // Baseline sits below the tick by this string's measured height plus 3 pixels.
            canvas.DrawText(txt, x_pos, chrtUL.Y + chrthgt + tickhgt + r.Height + 3, paint);

            txt = string.Format("{0:0.0}", ymax / 2.0) + " L";
            paint.MeasureText(txt, ref r);
            x_pos = (Int32)(chrtUL.X + q1 - r.Width / 2);
            canvas.DrawText(txt, x_pos, chrtUL.Y + chrthgt + tickhgt + r.Height + 3, paint);

            txt = "0";

            paint.MeasureText(txt, ref r);
            x_pos = (Int32)(chrtcntr.X - r.Width / 2);
            canvas.DrawText(txt, x_pos, chrtUL.Y + chrthgt + tickhgt + r.Height + 3, paint);

            txt = string.Format("{0:0.0}", ymax / 2.0) + " R";
            paint.MeasureText(txt, ref r);
            x_pos = (Int32)(chrtcntr.X + q1 - r.Width / 2);
            canvas.DrawText(txt, x_pos, chrtUL.Y + chrthgt + tickhgt + r.Height + 3, paint);

            txt = string.Format("{0:0.0}", ymax) + " R";
            paint.MeasureText(txt, ref r);
            x_pos = (Int32)(chrtUL.X + chrtwid - r.Width);
            canvas.DrawText(txt, x_pos, chrtUL.Y + chrthgt + tickhgt + r.Height + 3, paint);
        }

        /// <summary>
        /// Redraws every initialised row. It first paints the old positions over in WhiteSmoke,
        /// then draws fwval as an outline, the range brackets, and wval filled and outlined in
        /// navy, then the row's label and status mark. A value maps to value/ymax times half the
        /// plot width from the centre: with ymax 10 and chrtwid 400, -5 lands 100 pixels left, on
        /// the 5.0 L tick. Each array needs at least nmrkrs entries.
        /// </summary>
        public void UpdateMarker(SKCanvas canvas, string[] mid, double[] wval, double[] fwval, bool[] init, double[] wdrift, bool[] status, double[] wmin, double[] wmax)
        {
            // Used for text measurement; it hides the field x inside this method.
            SKRect x;

            if (updatebkg)
            {
                DrawBackground(canvas);
                updatebkg = false;
            }

            // The inner grid lines are drawn on every call because erasing markers with WhiteSmoke
            // paints over them.
            paint.Color = SKColors.SteelBlue;
            paint.StrokeWidth = 2;
            Int32 q1 = chrtwid / 4;
            canvas.DrawLine(chrtUL.X + q1, chrtUL.Y, chrtUL.X + q1, chrtUL.Y + chrthgt, paint);
            canvas.DrawLine(chrtcntr.X, chrtUL.Y, chrtcntr.X, chrtUL.Y + chrthgt, paint);
            canvas.DrawLine(chrtcntr.X + q1, chrtUL.Y, chrtcntr.X + q1, chrtUL.Y + chrthgt, paint);

            Int32 cx;
            // Centre of the first row; each later row is mrkrspcng lower whether or not it is
            // drawn, so rows keep fixed slots.
            Int32 yval = tpmrgn + mrkrspcng / 2;

            for (Int32 i = 0; i < nmrkrs; i++)
            {
                // This is the bool[] parameter, not the field init.
                if (init[i] == true)
                {
                    // Erase step: the previous current-value marker is filled and stroked in the
                    // plot colour at its old position.
                    canvas.Save();
                    paint.Color = SKColors.WhiteSmoke;
                    paint.StrokeWidth = 2;
                    paint.Style = SKPaintStyle.StrokeAndFill;
                    paint.StrokeJoin = SKStrokeJoin.Round;
                    cx = (Int32)(mrkrval[i] / ymax * (chrtwid / 2));
                    canvas.Translate(cx, yval);
                    canvas.DrawPath(p, paint);
                    canvas.Restore();

                    canvas.Save();
                    cx = (Int32)(fmrkrval[i] / ymax * (chrtwid / 2));
                    canvas.Translate(cx, yval);
                    canvas.DrawPath(p, paint);
                    canvas.Restore();

                    // Min and max marks appear only when the two differ, so the last drawn marks
                    // are erased whenever they differed, even if min and max are now equal.
                    if (maxmrkr[i] != minmrkr[i])
                    {
                        canvas.Save();
                        cx = (Int32)(maxmrkr[i] / ymax * (chrtwid / 2));
                        canvas.Translate(cx, yval);
                        canvas.DrawPath(lmp, paint);
                        canvas.Restore();

                        canvas.Save();
                        cx = (Int32)(minmrkr[i] / ymax * (chrtwid / 2));
                        canvas.Translate(cx, yval);
                        canvas.DrawPath(rmp, paint);
                        canvas.Restore();
                        // Erased once; the draw below sets both again while min and max differ.
                        minmrkr[i] = maxmrkr[i];
                    }

                    // The second value is drawn as an outline before the brackets and the filled
                    // current marker, so those are drawn over it.
                    canvas.Save();


                    paint.Color = mrkrclr[i];
                    paint.Style = SKPaintStyle.Stroke;
                    // Both ends are clamped, and the caller's array is changed in place.
                    if (fwval[i] > ymax)
                    {
                        fwval[i] = ymax;
                    }
                    else if (fwval[i] < -ymax)
                    {
                        fwval[i] = -ymax;
                    }
                    cx = (Int32)(fwval[i] / ymax * (chrtwid / 2));
                    canvas.Translate(cx, yval);
                    canvas.DrawPath(p, paint);
                    fmrkrval[i] = fwval[i];
                    canvas.Restore();

                    // The comparison uses the unclamped values; the clamping below then changes
                    // wmax and wmin in the caller's arrays, as it does for fwval.
                    if (wmax[i] != wmin[i])
                    {
                        paint.Color = SKColors.SteelBlue;
                        canvas.Save();
                        paint.Style = SKPaintStyle.StrokeAndFill;

                        if (wmax[i] > ymax)
                        {
                            wmax[i] = ymax;
                        }
                        else if (wmax[i] < -ymax)
                        {
                            wmax[i] = -ymax;
                        }
                        cx = (Int32)(wmax[i] / ymax * (chrtwid / 2));
                        canvas.Translate(cx, yval);
                        // The maximum gets the left-flaring bracket and the minimum the
                        // right-flaring one, so both face inward when min lies left of max.
                        canvas.DrawPath(lmp, paint);
                        maxmrkr[i] = wmax[i];
                        canvas.Restore();

                        canvas.Save();
                        if (wmin[i] > ymax)
                        {
                            wmin[i] = ymax;
                        }
                        else if (wmin[i] < -ymax)
                        {
                            wmin[i] = -ymax;
                        }
                        cx = (Int32)(wmin[i] / ymax * (chrtwid / 2));
                        canvas.Translate(cx, yval);
                        canvas.DrawPath(rmp, paint);
                        minmrkr[i] = wmin[i];
                        canvas.Restore();
                    }

                    // The current value is drawn last so it sits on top. The translation stays in
                    // effect for the text below, so the label and status mark move with the
                    // marker.
                    canvas.Save();
                    paint.Color = mrkrclr[i];
                    paint.Style = SKPaintStyle.StrokeAndFill;
                    if (wval[i] > ymax)
                    {
                        wval[i] = ymax;
                    }
                    else if (wval[i] < -ymax)
                    {
                        wval[i] = -ymax;
                    }
                    cx = (Int32)(wval[i] / ymax * (chrtwid / 2));
                    canvas.Translate(cx, yval);
                    canvas.DrawPath(p, paint);
                    paint.Color = SKColors.Navy;
                    paint.Style = SKPaintStyle.Stroke;
                    canvas.DrawPath(p, paint);
                    mrkrval[i] = wval[i];

                    paint.TextSize = mrkrtext;
                    paint.StrokeWidth = 8;
                    paint.Color = SKColors.WhiteSmoke;
                    paint.IsStroke = false;
                    string s;
                    // Shows "!" when the row's status is false; otherwise a space, which draws
                    // nothing visible.
                    if (!status[i])
                    {
                        s = "!";
                    }
                    else
                    {
                        s = " ";
                    }
                    x = new SKRect();
                    paint.TextSize = (Int32)(mrkrtext * 0.75);
                    paint.MeasureText(mid[i], ref x);
                    // The label is centred on the marker and raised above the row centre by twice
                    // its measured height.
                    canvas.DrawText(mid[i], chrtcntr.X - x.Width / 2, -(2 * x.Height) + 2, paint);

                    // A drift above -998 draws the status mark at normal size below the row
                    // centre; at -998 or below it is drawn 1.2 times larger, with its baseline at
                    // its own height below the centre.
                    if (wdrift[i] > -998)
                    {
                        paint.TextSize = mrkrtext;
                        paint.MeasureText(s, ref x);
                        canvas.DrawText(s, chrtcntr.X - x.Width / 2, 2 * x.Height + 15, paint);
                    }
                    else
                    {
                        paint.TextSize = (Int32)(mrkrtext * 1.2);
                        paint.MeasureText(s, ref x);
                        canvas.DrawText(s, chrtcntr.X - x.Width / 2, x.Height, paint);
                    }
                    canvas.Restore();
                }
                yval = yval + mrkrspcng;
            }
        }
    }
}
