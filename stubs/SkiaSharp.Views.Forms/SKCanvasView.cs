// Stand-in for SkiaSharp.Views.Forms (not served here): an SKCanvasView that paints into a real
// SkiaSharp bitmap which lasts between paints, as a phone's canvas does (the charts draw only the
// newest strip), sized from the laid-out Width/Height times the display density. Where the setting
// CANVAS_DIR names a folder, each paint is also written there as NAME.png (NAME is the view's
// StyleId, which the host sets from its x:Name).
using System;
using System.IO;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        SKBitmap bitmap;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Paints now, on the calling (main) thread; nothing is painted before the view is laid out.
        /// </summary>
        public void InvalidateSurface()
        {
            double density = Device.Info.ScalingFactor;
            int width = (int)(Width * density);
            int height = (int)(Height * density);
            if (width <= 0 || height <= 0)
                return;
            if (bitmap == null || bitmap.Width != width || bitmap.Height != height)
            {
                bitmap?.Dispose();
                bitmap = new SKBitmap(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
                bitmap.Erase(SKColors.Transparent);
            }
            using (SKSurface surface = SKSurface.Create(bitmap.Info, bitmap.GetPixels(), bitmap.RowBytes))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, bitmap.Info));
                surface.Canvas.Flush();
            }
            string folder = Environment.GetEnvironmentVariable("CANVAS_DIR");
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
                using (SKData png = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(Path.Combine(folder, (StyleId ?? "canvas") + ".png"), png.ToArray());
            }
        }

        /// <summary>
        /// A new size is drawn next on the main thread, after the SizeChanged handlers, as the
        /// phone redraws a view that was laid out again.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            Device.BeginInvokeOnMainThread(InvalidateSurface);
        }
    }
}
