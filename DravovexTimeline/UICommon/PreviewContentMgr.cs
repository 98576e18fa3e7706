using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Shared preview images.
    /// </summary>
    public static class PreviewContentMgr
    {
        private const int UnReachableImageSize = 256;

        private static readonly BitmapSource unReachableImage = CreateBlankImage(UnReachableImageSize);

        /// <summary>
        /// Placeholder for a file on media that cannot be reached; it is never saved as an item's
        /// thumbnail. It is a blank, transparent placeholder image of the thumbnail size (256x256).
        /// It is frozen, so any thread may use it, and it is always the same instance, so Equals
        /// tells it apart from real content.
        /// </summary>
        public static BitmapSource UnReachableImage
        {
            get { return unReachableImage; }
        }

        private static BitmapSource CreateBlankImage(int size)
        {
            int stride = size * 4;
            BitmapSource image = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgra32, null, new byte[stride * size], stride);
            image.Freeze();
            return image;
        }
    }
}
