/*
 * Draws a round wind dial with a triangular needle turned to the wind direction. The needle is
 * filled from its wide end in proportion to wind speed and hatched in proportion to a second
 * signed speed. Speed, signed speed and direction appear as text in three corners, and a status
 * box sits in the fourth. DrawBackground clears the canvas, re-runs Init when the canvas size has
 * changed, and paints the face, ticks and border. UpdateIndicator covers the previous texts and
 * needle before drawing new ones and calls DrawBackground first when update is set, so it relies
 * on the canvas keeping earlier drawing between calls.
 */
using System;
using SkiaSharp;
using Xamarin.Essentials;

namespace WindZero.Controls
{
    class WindIndicator
    {
        /// <summary>
        /// Starts true so the first UpdateIndicator paints the background; Update sets it again to
        /// force a repaint.
        /// </summary>
        public bool update = true;

        SKPointI center;

        int wid, hgt;
        /// <summary>
        /// rad is the dial radius; drad is the needle's half-length, set slightly inside the dial.
        /// </summary>
        int rad, drad;
        float needlewid = 8;

        /// <summary>
        /// Speed at which the needle is completely filled; higher speeds are capped to it.
        /// </summary>
        public int maxspd = 15;
        /// <summary>
        /// Corner margin; Init replaces it with 8% of the smaller canvas side.
        /// </summary>
        int mrg = 15;


        /// <summary>
        /// Needle triangle and the canvas-sized rounded border, both built by Init.
        /// </summary>
        SKPath tp;
        SKRoundRect border;

        SKPaint paint = new SKPaint();
        SKPaint wpaint = new SKPaint();
        /// <summary>
        /// x holds the needle corners, which UpdateIndicator also uses for the fill and hatch
        /// rectangles; wi holds the status box corners, ordered as two diagonals for the cross.
        /// </summary>
        SKPoint[] x = new SKPoint[4];
        SKPoint[] wi = new SKPoint[4];

        int textsize = 10;
        /// <summary>
        /// Last drawn direction in degrees; -1 means no needle has been drawn yet, so the first
        /// call erases nothing.
        /// </summary>
        int owindir = -1;

        double sdensity, sheight, swidth;
        public bool init = false;

        /// <summary>
        /// olddir, oldspd and oldaspd hold the measured sizes of the previously drawn texts so the
        /// next call can cover them with white; clip is the needle's bounding box, whose bottom
        /// sets the filled length.
        /// </summary>
        SKRect bounds, olddir, oldspd, oldaspd, clip;



        public WindIndicator()
        {
        }

        /// <summary>
        /// Lays out the dial for a cw by ch canvas. Example for 400 by 300 at density 2: mrg 24,
        /// rad (300-48)/2 = 126, text size 30, drad 126-20 = 106, needle half-width 26.5.
        /// </summary>
        public void Init(Int32 cw, Int32 ch)
        {
            bounds = new SKRect();

            DisplayInfo info = DeviceDisplay.MainDisplayInfo;
            swidth = info.Width;
            sheight = info.Height;
            sdensity = info.Density;

            wid = cw;
            hgt = ch;
            center.X = wid / 2;
            center.Y = hgt / 2;

            if (wid < hgt)
            {
                mrg = (Int32)(wid * 0.08);
                rad = (wid - 2 * mrg) / 2;
            }
            else
            {
                mrg = (Int32)(hgt * 0.08);
                rad = (hgt - 2 * mrg) / 2;
            }

            // Text size steps up with the dial radius.
            if (rad < 90)
            {
                textsize = 18;
            }
            else if (rad < 120)
            {
                textsize = 25;
            }
            else if (rad < 150)
            {
                textsize = 30;
            }
            else
            {
                textsize = 38;
            }
            drad = rad - (int)(10 * sdensity);

            needlewid = (float)(drad * 0.25);

            // Needle tip at the bottom, wide end across the top, spanning 2*drad; unrotated it
            // points straight down.
            x[0].X = center.X;
            x[0].Y = center.Y + drad;
            x[3] = x[0];
            x[1].X = center.X + needlewid;
            x[1].Y = center.Y - drad;
            x[2].X = center.X - needlewid;
            x[2].Y = center.Y - drad;

            tp = new SKPath();
            tp.FillType = SKPathFillType.EvenOdd;
            tp.MoveTo(x[0]);
            tp.LineTo(x[1]);
            tp.LineTo(x[2]);
            tp.LineTo(x[3]);
            tp.Close();

            // Bounding box of the unrotated needle; only its bottom edge changes later.
            clip = new SKRect();
            clip.Bottom = x[0].Y;
            clip.Left = x[2].X;
            clip.Top = x[1].Y;
            clip.Right = x[1].X;

            init = true;

            // The status box is a mrg-sized square set half a margin in from the top-left corner,
            // and wi[0]-wi[1] and wi[2]-wi[3] are its two diagonals.
            wi[0].X = 0.5f * mrg;
            wi[0].Y = 0.5f * mrg;
            wi[1].X = wi[0].X + mrg;
            wi[1].Y = wi[0].Y + mrg;
            wi[2].X = wi[0].X;
            wi[2].Y = wi[0].Y + mrg;
            wi[3].X = wi[0].X + mrg;
            wi[3].Y = wi[0].Y;

            SKRect rect = new SKRect(1, 1, wid - 1, hgt - 1);
            border = new SKRoundRect(rect, mrg);

        }

        public void Update()
        {
            update = true;
        }

        /// <summary>
        /// Clears the whole canvas and, when inactive, stops there, leaving it blank.
        /// </summary>
        public void DrawBackground(SKCanvas canvas, bool active)
        {
            double angle;
            float cx, cy, cxx, cyy;

            canvas.Clear();

            // Before the first Init the stored size is zero, so the first call on a nonempty
            // canvas always initialises.
            SKRectI r = canvas.DeviceClipBounds;
            if (r.Right != wid || r.Bottom != hgt)
            {
                Init(r.Right, r.Bottom);
            }
            if (!active)
            {
                return;
            }

            wpaint.Style = SKPaintStyle.StrokeAndFill;
            wpaint.StrokeJoin = SKStrokeJoin.Miter;
            wpaint.Color = SKColors.WhiteSmoke;
            wpaint.StrokeWidth = 6;
            wpaint.IsAntialias = true;

            paint.Style = SKPaintStyle.Fill;
            paint.Color = SKColors.WhiteSmoke;
            canvas.DrawCircle(center.X, center.Y, rad, paint);

            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = 3;
            paint.Color = SKColors.SteelBlue;
            canvas.DrawCircle(center.X, center.Y, rad, paint);


            // Twelve ticks, one every 30 degrees, from the dial edge outward by half a margin. The
            // constant converts degrees to radians; sine gives x and minus cosine gives y, so 0 is
            // at the top and angles run clockwise, and at 90 the tick points right.
            for (Int32 i = 0; i < 360; i = i + 30)
            {
                angle = i * 0.01745329;
                angle = Math.Sin(angle);
                cx = (Single)(center.X + angle * rad);
                cxx = (Single)(center.X + angle * (rad + mrg / 2));
                angle = Math.Cos(i * 0.01745329);
                cy = (Single)(center.Y - angle * rad);
                cyy = (Single)(center.Y - angle * (rad + mrg / 2));
                canvas.DrawLine(cx, cy, cxx, cyy, paint);
            }

            wpaint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = 2;
            canvas.DrawRoundRect(border, paint);

            // Seeds the previous-text sizes from sample strings at wpaint's current text size, so
            // the first cover rectangles have a size.
            wpaint.MeasureText("888", ref olddir);
            wpaint.MeasureText("28.8", ref oldspd);
            wpaint.MeasureText("28.8", ref oldaspd);
        }

        /// <summary>
        /// Draws one frame and does nothing at all when inactive. Negative speed and direction are
        /// treated as zero; the sign of awindspd picks the R or L suffix, and its magnitude drives
        /// the hatching.
        /// </summary>
        public void UpdateIndicator(SKCanvas canvas, Int32 windir, double windspd, double awindspd, SKColor sclr, bool active, bool status)
        {
            if (!active)
            {
                return;
            }

            if (update)
            {
                DrawBackground(canvas, active);
                update = false;
            }
            if (windspd < 0)
            {
                windspd = 0;
            }

            wpaint.Color = sclr;
            wpaint.Style = SKPaintStyle.StrokeAndFill;
            wpaint.TextSize = textsize;

            Single x_pos, y_pos;
            string txt;

            txt = windspd.ToString("F1");
            wpaint.MeasureText(txt, ref bounds);
            wpaint.TextSize = textsize;
            wpaint.StrokeWidth = 1;

            wpaint.Color = SKColors.White;
            // Covers the previous speed text with white at its stored size and the same
            // right-aligned anchor, before the new size is stored and the new text drawn.
            canvas.DrawRect(wid - mrg / 2 - oldspd.Width - 3, hgt - oldspd.Height - mrg / 2, oldspd.Width + 1, oldspd.Height + 1, wpaint);

            oldspd = bounds;

            wpaint.IsStroke = false;
            wpaint.Color = sclr;
            wpaint.MeasureText(txt, ref bounds);
            wpaint.TextSize = textsize;
            x_pos = wid - mrg / 2 - bounds.Width - 3;
            y_pos = hgt - mrg / 2;
            canvas.DrawText(txt, x_pos, y_pos, wpaint);

            wpaint.Color = sclr;
            wpaint.Style = SKPaintStyle.StrokeAndFill;
            wpaint.TextSize = textsize;
            // Positive reads R and negative reads L with the sign dropped; exactly zero reads 0.0
            // with no suffix.
            if (awindspd > 0)
            {
                txt = string.Format("{0:0.0}", awindspd) + " R";
            }
            else if (awindspd < 0)
            {
                txt = string.Format("{0:0.0}", -awindspd) + " L";
            }
            else
            {
                txt = "0.0";
            }
            wpaint.MeasureText(txt, ref bounds);
            wpaint.TextSize = textsize;
            wpaint.StrokeWidth = 1;

            wpaint.Color = SKColors.White;
            canvas.DrawRect(wid - mrg / 2 - oldaspd.Width - 3, mrg / 3, oldaspd.Width + 1, oldaspd.Height + 1, wpaint);

            oldaspd = bounds;

            wpaint.IsStroke = false;
            wpaint.Color = sclr;
            wpaint.MeasureText(txt, ref bounds);
            wpaint.TextSize = textsize;
            x_pos = wid - mrg / 2 - bounds.Width - 3;
            y_pos = bounds.Height + mrg / 3;
            canvas.DrawText(txt, x_pos, y_pos, wpaint);

            if (windir < 0)
            {
                windir = 0;
            }
            txt = string.Format("{0}", windir);
            wpaint.MeasureText(txt, ref bounds);

            wpaint.Color = sclr;
            wpaint.Style = SKPaintStyle.StrokeAndFill;
            wpaint.StrokeWidth = 1;

            wpaint.Color = SKColors.White;
            canvas.DrawRect(mrg / 2, hgt - olddir.Height - mrg / 2, olddir.Width + 2, olddir.Height + 1, wpaint);

            olddir = bounds;

            wpaint.IsStroke = false;
            wpaint.Color = sclr;
            wpaint.MeasureText(txt, ref bounds);
            x_pos = mrg / 2;
            y_pos = hgt - mrg / 2;
            canvas.DrawText(txt, x_pos, y_pos, wpaint);

            // Saved so RestoreToCount can undo both rotations and both clips at once.
            Int32 aa = canvas.Save();

            if (windir < 0)
            {
                windir = 0;
            }

            // Erases the old needle by turning to its direction and painting it in the face colour
            // with a 10-pixel round stroke, so its outline edges are covered too.
            if (owindir >= 0)
            {
                wpaint.Color = SKColors.WhiteSmoke;
                wpaint.StrokeWidth = 10;
                wpaint.Style = SKPaintStyle.StrokeAndFill;
                wpaint.StrokeJoin = SKStrokeJoin.Round;


                canvas.RotateDegrees(owindir, center.X, center.Y);
                canvas.DrawPath(tp, wpaint);
            }

            // The filled length from the wide end is the capped speed's share of 2*drad; with
            // maxspd 15 and a speed of 7.5 it reaches the dial centre.
            double sc = windspd;
            if (sc > maxspd)
            {
                sc = maxspd;
            }
            float sf = (float)sc / maxspd;
            float lgth = sf * drad * 2;
            clip.Bottom = x[1].Y + lgth;

            wpaint.Color = sclr;
            wpaint.StrokeWidth = 2;
            wpaint.StrokeJoin = SKStrokeJoin.Round;

            // The canvas is already turned by the old angle, so turning by the difference gives
            // the new one; on the first call (owindir -1) it has not been turned.
            canvas.RotateDegrees(windir - Math.Max(owindir, 0), center.X, center.Y);

            wpaint.Style = SKPaintStyle.Stroke;
            canvas.DrawPath(tp, wpaint);

            // The clip rectangle is in rotated coordinates, so the fill follows the needle.
            canvas.ClipRect(clip, SKClipOperation.Intersect, false);
            wpaint.Style = SKPaintStyle.StrokeAndFill;
            canvas.DrawPath(tp, wpaint);

            wpaint.StrokeWidth = 1;
            // Hatching uses 2-pixel lines repeated on a 4-pixel grid, drawn in white.
            SKPathEffect p = SKPathEffect.Create2DLine(2, SKMatrix.MakeScale(4, 4));
            wpaint.PathEffect = p;
            wpaint.Color = SKColors.White;

            if (awindspd < 0)
            {
                awindspd = -awindspd;
            }
            if (awindspd > maxspd)
            {
                awindspd = maxspd;
            }
            sf = (float)awindspd / maxspd;
            lgth = sf * drad * 2;

            // The path clip intersects with the speed clip still in effect, so the hatching never
            // reaches past the filled part.
            canvas.ClipPath(tp, SKClipOperation.Intersect, false);

            wpaint.Style = SKPaintStyle.StrokeAndFill;
            // The arguments are left, top, width and height; the rectangle is wider than the
            // needle, and the path clip trims it.
            canvas.DrawRect(x[2].X - 8, x[1].Y, x[1].X + 8, lgth, wpaint);

            wpaint.PathEffect = null;
            // The effect is detached from the paint before it is disposed.
            p.Dispose();

            canvas.RestoreToCount(aa);

            // True status fills the box white; false draws an orange cross and an outline.
            if (status)
            {
                wpaint.Color = SKColors.White;
                wpaint.Style = SKPaintStyle.StrokeAndFill;
                canvas.DrawRect(wi[0].X, wi[0].Y, mrg, mrg, wpaint);
            }
            else
            {
                wpaint.Color = SKColors.DarkOrange;
                wpaint.Style = SKPaintStyle.Stroke;
                canvas.DrawPoints(SKPointMode.Lines, wi, wpaint);
                canvas.DrawRect(wi[0].X, wi[0].Y, mrg, mrg, wpaint);
            }

            // Stored after drawing so the next call can erase this needle.
            owindir = windir;
        }
    }
}
