/*
 * Keeps a TimelineBoard's zoom in step with four edge sliders. Attach caches two item templates
 * and hooks every slider's ValueChanged to one handler, and Detach unhooks them. A slider move is
 * clamped, turned into a scale of one minus position over slider length, and passed to
 * ApplyScaleValue. That method sets the items panel ratio, swaps the item template, moves all four
 * sliders and the background canvas to the matching position, and stores the scale in Setting.
 * Which slider length and canvas axis are used depends on Setting.DockDir.
 */
using System.Windows;
using System.Windows.Controls;
using Dravovex.Timeline.UICommon;
using System.Windows.Threading;

namespace Dravovex.Timeline.UIProcessor
{
    class TimelineBoardScalingAnimator
    {
        private TimelineBoard attachTarget;

        /// <summary>
        /// Templates used at or above the gray-out ratio and below it; either may be null if its
        /// resource key is not found, and then ApplyScaleValue leaves the current template in
        /// place.
        /// </summary>
        DataTemplate dtWithIcon;
        DataTemplate dtWithoutIcon;

        public TimelineBoardScalingAnimator()
        {
        }

        public void Attach(TimelineBoard target)
        {
            // Unhooking the previous board first keeps a repeated Attach from doubling the
            // handlers, and Attach(null) just detaches.
            this.Detach();

            if (target != null)
            {
                attachTarget = target;

                dtWithIcon = attachTarget.TryFindResource("DTBindedIcon") as DataTemplate;
                dtWithoutIcon = attachTarget.TryFindResource("DTNotBindedIcon") as DataTemplate;

                attachTarget.BottomLeftSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
                attachTarget.BottomRightSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);

                attachTarget.TopLeftSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
                attachTarget.TopRightSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
            }
        }

        public void Detach()
        {
            if (attachTarget != null)
            {
                // Removing a freshly built delegate works because delegates compare equal by
                // target and method.
                attachTarget.BottomLeftSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
                attachTarget.BottomRightSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);

                attachTarget.TopLeftSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
                attachTarget.TopRightSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);

                // Clearing the target makes a second Detach do nothing.
                attachTarget = null;
            }
        }
        /// <summary>
        /// Both accessors go through attachTarget, so they need a successful Attach first.
        /// </summary>
        public double CurScaleValue
        {
            get { return attachTarget.ItemsPanel.ScaleRatio; }
            set {ApplyScaleValue(value);}
        }
        protected void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            switch (Setting.DockDir)
            {
                case Dock.Top:
                case Dock.Bottom:
                    // Clamps the position so the scale cannot fall below
                    // TimelineItemMinScaleRatio. With Height 100 and a ratio of 0.2, any value of
                    // 80 or more is set to 80, giving scale 0.2. Writing Value here raises
                    // ValueChanged again with the clamped value.
                    if (slider.Value >= slider.Height * (1 - Setting.TimelineItemMinScaleRatio))
                    {
                        slider.Value = slider.Height * (1 - Setting.TimelineItemMinScaleRatio);
                    }
                    break;
                case Dock.Left:
                case Dock.Right:
                    if (slider.Value >= slider.Width * (1 - Setting.TimelineItemMinScaleRatio))
                    {
                        slider.Value = slider.Width * (1 - Setting.TimelineItemMinScaleRatio);
                    }
                    break;
            }
            if (slider != null)
            {
                double value = 0.0;
                switch (Setting.DockDir)
                {
                    case Dock.Top:
                    case Dock.Bottom:
                        // A position of 30 on a slider 100 high gives scale 0.7, and a position of
                        // 0 gives full scale 1.
                        value = 1 - slider.Value / slider.Height;
                        break;
                    case Dock.Left:
                    case Dock.Right:
                        value = 1 - slider.Value / slider.Width;
                        break;
                }
                // Saves the clamped slider position, not the scale, to Setting.
                Setting.SliderValue = slider.Value;
                ApplyScaleValue(value);
            }
        }

        public bool ApplyScaleValue(double newScale)
        {
             // A missing panel or a scale outside 0 to 1 returns false and changes nothing.
             if (attachTarget.ItemsPanel != null &&
                 0.0 <= newScale && newScale <= 1.0)
                {
                    if (newScale < Setting.TimelineItemGrayOutScaleRatio)
                    {
                        if (dtWithoutIcon != null && attachTarget.itemsCtl.ItemTemplate != dtWithoutIcon)
                        {
                            attachTarget.itemsCtl.ItemTemplate = dtWithoutIcon;
                        }
                    }
                    else
                    {
                        if (dtWithIcon != null && attachTarget.itemsCtl.ItemTemplate != dtWithIcon)
                        {
                            attachTarget.itemsCtl.ItemTemplate = dtWithIcon;
                        }
                    }

                    // Reverses the handler's mapping using BottomLeftSlider's length for all four
                    // sliders, so scale 0.7 with length 100 gives position 30.
                    double canvasPosition = 0;
                    switch (Setting.DockDir)
                    {
                        case Dock.Top:
                        case Dock.Bottom:
                            canvasPosition = (1 - newScale) * attachTarget.BottomLeftSlider.Height;
                            break;
                        case Dock.Left:
                        case Dock.Right:
                            canvasPosition = (1 - newScale) * attachTarget.BottomLeftSlider.Width;
                            break;
                    }

                    // Each write below is made only when the value differs, which keeps the
                    // ValueChanged calls raised by the slider writes from redoing work already
                    // done.
                    if (attachTarget.ItemsPanel.ScaleRatio != newScale)
                    {
                        attachTarget.ItemsPanel.ScaleRatio = newScale;
                    }

                    if (canvasPosition != attachTarget.BottomLeftSlider.Value)
                    {
                        attachTarget.BottomLeftSlider.Value = canvasPosition;
                    }
                    if (canvasPosition != attachTarget.BottomRightSlider.Value)
                    {
                        attachTarget.BottomRightSlider.Value = canvasPosition;
                    }
                    if (canvasPosition != attachTarget.TopLeftSlider.Value)
                    {
                        attachTarget.TopLeftSlider.Value = canvasPosition;
                    }
                    if (canvasPosition != attachTarget.TopRightSlider.Value)
                    {
                        attachTarget.TopRightSlider.Value = canvasPosition;
                    }
                    // Keeps Setting.MainWinTimelineScale equal to the scale just applied.
                    if (Setting.MainWinTimelineScale != newScale)
                    {
                        Setting.MainWinTimelineScale = newScale;
                    }
                    // The background shifts by the slider position, positive for Bottom and Right
                    // docking and negative for Top and Left.
                    switch (Setting.DockDir)
                    {
                        case Dock.Bottom :
                            if (canvasPosition != Canvas.GetTop(attachTarget.background))
                            {
                                Canvas.SetTop(attachTarget.background, canvasPosition);
                            }
                            break;
                        case Dock.Top  :
                            if (canvasPosition != -(Canvas.GetTop(attachTarget.background)))
                            {
                                // TopLeftSlider's Maximum equals its length, so this is simply
                                // -canvasPosition, matching the check above.
                                Canvas.SetTop(attachTarget.background, -(canvasPosition * attachTarget.TopLeftSlider.Height / attachTarget.TopLeftSlider.Maximum));
                            }
                            break;
                        case Dock.Right :
                            if (canvasPosition != Canvas.GetLeft(attachTarget.background))
                            {
                                Canvas.SetLeft(attachTarget.background, canvasPosition);
                            }
                            break;
                        case Dock.Left :
                            if (canvasPosition != -(Canvas.GetLeft(attachTarget.background)))
                            {
                                // Mirrors the Top case on the horizontal axis, scaling by
                                // TopLeftSlider's Width over its Maximum.
                                Canvas.SetLeft(attachTarget.background, -(canvasPosition * attachTarget.TopLeftSlider.Width / attachTarget.TopLeftSlider.Maximum));
                            }
                            break;
                    }
                    // True tells callers the scale was applied; slider_ValueChanged ignores this
                    // result.
                    return true;
                }
            return false;
        }
    }
}
