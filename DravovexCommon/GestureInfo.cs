using System;
using System.Windows;

namespace Dravovex.Common
{
    /// <summary>
    /// Gesture ids of WM_GESTURE (GID_ZOOM, GID_PAN); other gestures keep their own id.
    /// </summary>
    public enum GestureID
    {
        TIMELINE_ZOOM = 3,
        TIMELINE_PAN = 4
    }

    /// <summary>
    /// One WM_GESTURE message as the main window's hook uses it.
    /// </summary>
    public class GestureInfo
    {
        /// <summary>
        /// The gesture.
        /// </summary>
        public GestureID GID { get; internal set; }

        /// <summary>
        /// Zoom: the factor by which the distance between the fingers changed since the previous
        /// zoom message (1 at the start of a zoom). Pan: the distance between the fingers.
        /// </summary>
        public double Argu { get; internal set; }

        /// <summary>
        /// Where the gesture is, in screen coordinates (device pixels).
        /// </summary>
        public Point Pos { get; internal set; }

        /// <summary>
        /// What the window procedure returns for the message.
        /// </summary>
        public IntPtr LResult { get; internal set; }
    }
}
