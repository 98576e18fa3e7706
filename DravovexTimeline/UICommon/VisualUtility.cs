using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DragDropEffects = System.Windows.DragDropEffects;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Renders a visual into a bitmap whose resolution follows the display's DPI and the given
    /// scale.
    /// </summary>
    public class VisualUtility
    {
        public static RenderTargetBitmap CreateBitmapFromVisual(double width, double height, Visual visualToRender, bool undoTransformation,Size curScale,double animationDistance)
        {
            if (visualToRender == null)
            {
                return null;
            }

            // Adding 0.5 before Floor rounds the size to the nearest pixel. The horizontal DPI
            // scales with width per 1280 units and the vertical DPI with height per
            // animationDistance, each divided by the current scale. A zero scale or zero
            // animationDistance gives an infinite DPI.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Floor(width + 0.5), (int)Math.Floor(height + 0.5), DeviceHelper.PixelsPerInch(Orientation.Horizontal) * (width / 1280 / curScale.Width), DeviceHelper.PixelsPerInch(Orientation.Vertical) * (height / animationDistance / curScale.Height), PixelFormats.Pbgra32);

            if (undoTransformation)
            {
                // Painting through a VisualBrush into a fresh rectangle at the origin drops the
                // visual's own offset and transforms from the result.
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    VisualBrush vb = new VisualBrush(visualToRender);
                    dc.DrawRectangle(
                        vb,
                        null,
                        new Rect(new Point(), new Size(width, height)));
                }

                bitmap.Render(dv);
            }
            else
            {
                bitmap.Render(visualToRender);
            }

            return bitmap;
        }
    }
}
