/*
 * Saves, loads and clears the preview image stored on disk for an MRU entity. Saving encodes a
 * bitmap as PNG at the entity's ImageFilePath and stamps LastModifiedTime. Loading reads that file
 * back only under certain entity conditions. Clearing deletes the file and blanks the entity's
 * path and GUID.
 */
using System;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using Dravovex.Common;
using Dravovex.DataProcess;

namespace Dravovex.Timeline.UICommon
{
    public class ImageStorage
    {
        public static bool SaveItemContent(TimelineItem item)
        {
            return SaveFileContent(item.Entity, item.DefaultImage);
        }

        public static bool SaveFileContent(MRUEntity entity, BitmapSource imageSrc)
        {
            // ImageFilePath is read only after InvalidGUID(false) has run on the entity, so the
            // path used is whatever the entity exposes after that call.
            entity.InvalidGUID(false);
            string newFileName = entity.ImageFilePath;
            // An empty path or a null image skips the write and returns false.
            if (!String.IsNullOrEmpty(newFileName) && imageSrc != null)
            {
                try
                {
                    // Creates the target folder if it is missing. FileMode.Create below overwrites
                    // any existing image at the same path.
                    Directory.CreateDirectory(Path.GetDirectoryName(newFileName));
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(imageSrc));

                    using (FileStream fs = new FileStream(newFileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        encoder.Save(fs);
                    }

                    // The timestamp is updated only after the PNG has been written completely.
                    entity.LastModifiedTime = DateTime.Now;
                    return true;
                }
                catch (Exception exc)
                {
                    // Any failure is logged and reported as false instead of being thrown, and
                    // LastModifiedTime stays unchanged.
                    Logger.WriteException(exc);
                }
            }
            return false;
        }

        public static BitmapSource FindImage(MRUEntity mruEntity)
        {
            // A cached image is returned only for an entity on removable media or one that is not
            // modified. A modified entity gets null, as does a missing file.
            if (mruEntity != null
                && (mruEntity.IsInRemoveableMedia || !mruEntity.IsModified))
            {
                if (!String.IsNullOrEmpty(mruEntity.ImageFilePath)
                    && File.Exists(mruEntity.ImageFilePath))
                {
                    try
                    {
                        BitmapImage src = new BitmapImage();
                        src.BeginInit();
                        // OnLoad reads the whole file during EndInit and releases it, so
                        // SaveFileContent or ClearImage can later overwrite or delete the file.
                        src.CacheOption = BitmapCacheOption.OnLoad;
                        src.UriSource = new Uri(mruEntity.ImageFilePath, UriKind.RelativeOrAbsolute);
                        src.EndInit();
                        return src;
                    }
                    catch (Exception exc)
                    {
                        Logger.WriteException(exc);
                    }
                }
            }
            return null;
        }

        public static void ClearImage(TimelineItem item)
        {
            try
            {
                if (File.Exists(item.Entity.ImageFilePath))
                {
                    File.Delete(item.Entity.ImageFilePath);
                }
            }
            catch (Exception)
            { }
            finally
            {
                // The finally block blanks the path and GUID even if the delete failed. Delete
                // errors are swallowed.
                item.Entity.ImageFilePath = string.Empty;
                item.Entity.ImageGuid = string.Empty;
            }
        }
    }
}
