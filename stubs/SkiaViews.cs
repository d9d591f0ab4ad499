// Stand-in for SkiaSharp.Views.Forms' SKCanvasView: on the frame after each invalidation or
// resize it raises PaintSurface on a real SkiaSharp raster surface of the view's size, and keeps
// what was drawn as Snapshot. Called members only.
using System;
using SkiaSharp;
using StandIn;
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
        bool _framePending;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public SKImage Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            if (_framePending)
            {
                return;
            }
            _framePending = true;
            Host.Post(Paint);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        void Paint()
        {
            _framePending = false;
            int width = (int)(Width * Host.Density);
            int height = (int)(Height * Host.Density);
            if (width <= 0 || height <= 0)
            {
                return;
            }
            var info = new SKImageInfo(width, height);
            using SKSurface surface = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            Snapshot?.Dispose();
            Snapshot = surface.Snapshot();
        }
    }
}
