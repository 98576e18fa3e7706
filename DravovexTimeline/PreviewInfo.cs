/*
 * Describes how a file is previewed, holding a handler GUID, extension, content type and perceived
 * category, plus a helper that turns a perceived-type string into the enum.
 */
namespace Dravovex.Timeline
{
    public class PreviewInfo
    {
        public enum FilePerceivedType
        {
            Text = 0,
            Image = 1,
            Audio = 2,
            Video = 3,
            Document = 4,
            System = 5,
            Unknown = 6
        }

        public string HandlerGUID { get; set; }
        public string FileExt { get; set; }
        public string ContentType { get; set; }
        public FilePerceivedType PerceivedType { get; set; }

        public static FilePerceivedType Convert(string perceivedType)
        {
            // Matching is case-insensitive through ToLower, so "Image" and "IMAGE" both give
            // Image. Any other string, including an empty one, falls to Unknown. A null argument
            // throws, because ToLower is called on it.
            switch (perceivedType.ToLower())
            {
                case "text":
                    return FilePerceivedType.Text;
                case "image":
                    return FilePerceivedType.Image;
                case "audio":
                    return FilePerceivedType.Audio;
                case "video":
                    return FilePerceivedType.Video;
                case "document":
                    return FilePerceivedType.Document;
                case "system":
                    return FilePerceivedType.System;
                default:
                    return FilePerceivedType.Unknown;
            }
        }
    }
}
