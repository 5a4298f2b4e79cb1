using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Media.Imaging;

namespace General.Helpers
{
    public static class ImageHelper
    {
        /// <summary>
        /// Writes the image to filePath as PNG. A failure, such as no image yet, is logged and not
        /// thrown.
        /// </summary>
        public static void SaveBitmapImageToFile(BitmapImage image, string filePath)
        {
            try
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    encoder.Save(fileStream);
                }
            }
            catch (Exception ex)
            {
                ErrorMessages.InsertLog("Error in SaveBitmapImageToFile: " + ex.Message, EventLogEntryType.Error);
            }
        }
    }
}
