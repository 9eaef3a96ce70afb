/*
 * Adds a Beak dependency property that picks one of four corners, and after the normal Border
 * renders a filled triangle at that corner. The triangle's tip lies diagonally outside the box,
 * and its base crosses the corner inside it. Because the property is registered with
 * AffectsRender, changing Beak redraws the border.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Autodesk.ProcessPower.Windows
{
    public enum BeakPlacement
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    // A Border drawn as a callout: its beak stands out of the corner that Beak names, towards the tracked point.
    public class BeakyBorder : Border
    {
        public static readonly DependencyProperty BeakProperty = DependencyProperty.Register("Beak", typeof(BeakPlacement), typeof(BeakyBorder),
            new FrameworkPropertyMetadata(BeakPlacement.TopLeft, FrameworkPropertyMetadataOptions.AffectsRender));

        public BeakPlacement Beak
        {
            get { return (BeakPlacement)GetValue(BeakProperty); }
            set { SetValue(BeakProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // The beak is at most 12 units, and at most half the smaller side; a 20 by 100 border
            // gives min(12, 10) = 10.
            double size = Math.Min(12.0, Math.Min(ActualWidth, ActualHeight) / 2.0);
            bool right = Beak == BeakPlacement.TopRight || Beak == BeakPlacement.BottomRight;
            bool bottom = Beak == BeakPlacement.BottomLeft || Beak == BeakPlacement.BottomRight;
            double x = right ? ActualWidth : 0.0;
            double y = bottom ? ActualHeight : 0.0;
            StreamGeometry beak = new StreamGeometry();
            using (StreamGeometryContext ctx = beak.Open())
            {
                // Starts a filled, closed figure at the tip, one size out from the corner on both
                // axes.
                ctx.BeginFigure(new Point(right ? x + size : x - size, bottom ? y + size : y - size), true, true);
                // The two base points sit on the edges that meet at the corner; for TopLeft with
                // size 12 they are (12,0) and (0,12), with the tip at (-12,-12).
                ctx.LineTo(new Point(right ? x - size : x + size, y), true, false);
                ctx.LineTo(new Point(x, bottom ? y - size : y + size), true, false);
            }
            // Fills with Background, or with BorderBrush where there is no Background; the outline
            // takes only the left border thickness.
            dc.DrawGeometry(Background ?? BorderBrush, new Pen(BorderBrush, BorderThickness.Left), beak);
        }
    }
}
