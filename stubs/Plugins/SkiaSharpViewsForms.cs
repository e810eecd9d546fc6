/*
 * Stand-in for the SkiaSharp.Views.Forms package: SKCanvasView, a view the app draws on with
 * SkiaSharp when asked to (InvalidateSurface), and the colour conversion the drawing uses.
 */
using System;
using SkiaSharp;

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

    public class SKCanvasView : Xamarin.Forms.View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // The size of the drawing surface in pixels: the view's size at the screen's density.
        public SKSize CanvasSize { get; private set; }

        // Draws the view again: a surface of the view's size is handed to PaintSurface.
        public void InvalidateSurface()
        {
            var density = Xamarin.Forms.Device.Info?.ScalingFactor ?? 1;
            var info = new SKImageInfo((int)(Width * density), (int)(Height * density));
            if (info.Width <= 0 || info.Height <= 0)
                return;
            CanvasSize = new SKSize(info.Width, info.Height);
            using (var surface = SKSurface.Create(info))
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Xamarin.Forms.Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
