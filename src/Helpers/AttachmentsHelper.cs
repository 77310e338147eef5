/*
 * Turns a file the user picks, a new camera photo or a gallery photo into a LocalFile holding its
 * name and bytes, and shows an alert and returns null whenever a step fails. Each of the three
 * static methods takes the same path: open the picker, read the whole stream into one byte array,
 * and pass image bytes to MediaService.ResizeImage with 1080 and 1080. It then rejects data over
 * 8,000,000 bytes and marks images as FileTypes.Internal with an ImageSource built from the bytes.
 * Only the general file picker also accepts non-image files, from a fixed set of extensions, and
 * stores them as FileTypes.File.
 */
using PelraNor.Localization;
using Microsoft.Maui.Storage;
using PelraNor.Enums;
using PelraNor.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using PelraNor.Services;

namespace PelraNor.Helpers
{
    public class AttachmentsHelper
    {
        /// <summary>
        /// Any exception while picking or reading ends in the "No files selected." alert and a null
        /// result, before any type or size check runs.
        /// </summary>
        public static async Task<LocalFile> GetFileForAttachment()
        {
            byte[] fileData = null;
            string filePath = "";
            LocalFile localFile = null;
            try
            {
                var file = await FilePicker.Default.PickAsync(new PickOptions { FileTypes = null });

                filePath = file.FileName;

                using var fileStream = await file.OpenReadAsync();
                if (fileStream != null)
                {
                    // The buffer is sized from the stream's Length, so the whole file is held in
                    // memory at once before any check.
                    byte[] buff = new byte[(int)fileStream.Length];
                    await fileStream.ReadExactlyAsync(buff, 0, (int)fileStream.Length);
                    fileData = buff;
                } 
                else
                {
                    await AlertMessageHelper.ShowAlert("", "No files selected.", "");
                    return null;
                }
            }
            catch
            {
                await AlertMessageHelper.ShowAlert("", "No files selected.", "");
                return null;
            }

            // Empty data skips every check and returns null without an alert, because localFile is
            // still null at this point.
            if (fileData != null && fileData.Length > 0)
            {
                // The extension is lowercased before comparing, so "Scan.PDF" passes; anything
                // other than .txt, .jpeg, .jpg, .pdf or .png is rejected before any resizing
                // happens.
                if (Path.GetExtension(filePath).ToLower() != ".txt"
                    && Path.GetExtension(filePath).ToLower() != ".jpeg"
                    && Path.GetExtension(filePath).ToLower() != ".jpg"
                    && Path.GetExtension(filePath).ToLower() != ".pdf"
                    && Path.GetExtension(filePath).ToLower() != ".png")
                {
                    await AlertMessageHelper.ShowAlert(string.Empty, Resource.UnacceptableFileType, Resource.OK);
                    return null;
                }
                
                if (Path.GetExtension(filePath).ToLower() == ".jpeg"
                    || Path.GetExtension(filePath).ToLower() == ".jpg"
                    || Path.GetExtension(filePath).ToLower() == ".png")
                {
                    // .png is resized with the JPEG flag off, while .jpg and .jpeg are resized
                    // with it on.
                    var isJpeg = Path.GetExtension(filePath).ToLower() != ".png";
                    
                    byte[] resizedFile = MediaService.ResizeImage(fileData, 1080, 1080, isJpeg);
                    
                    localFile = new LocalFile
                    {
                        FullPath = filePath,
                        Data = resizedFile
                    };
                }
                else
                {
                    localFile = new LocalFile
                    {
                        FullPath = filePath,
                        Data = fileData
                    };
                }

                // Size is measured in decimal megabytes on the stored bytes, which for images
                // means after resizing: 9,500,000 bytes gives 9.5 and is rejected, while exactly
                // 8,000,000 gives 8 and passes.
                double fileSize = localFile.Data.Length / 1000000.0;
                if (fileSize > 8)
                {
                    await AlertMessageHelper.ShowAlert(string.Empty, Resource.UnacceptableFileSize, Resource.OK);
                    return null;
                }

                if (Path.GetExtension(filePath).ToLower() == ".jpeg"
                    || Path.GetExtension(filePath).ToLower() == ".jpg"
                    || Path.GetExtension(filePath).ToLower() == ".png")
                {
                    // The factory wraps the same byte array in a new MemoryStream on each call, so
                    // the image source can be loaded more than once.
                    var imageSource = ImageSource.FromStream(() => new MemoryStream(localFile.Data));
                    localFile.Type = FileTypes.Internal;
                    localFile.ImageInternal = imageSource;
                }
                else
                {
                    localFile.Type = FileTypes.File;
                }
            }

            return localFile;
        }

        /// <summary>
        /// A PermissionException shows the camera-access alert, and any other exception shows its
        /// own message. Unlike the other two methods, this one checks the 8 MB limit on the raw
        /// captured bytes, before resizing.
        /// </summary>
        public static async Task<LocalFile> TakePhotoForAttachment()
        {
            byte[] fileData = null;
            LocalFile localFile = null;
            string filePath = "";

            try
            {
                var photo = await MediaPicker.CapturePhotoAsync();
                filePath = photo.FileName;

                using var fileStream = await photo.OpenReadAsync();
                if (fileStream != null)
                {
                    byte[] buff = new byte[(int)fileStream.Length];
                    await fileStream.ReadExactlyAsync(buff, 0, (int)fileStream.Length);
                    fileData = buff;
                }
                else
                {
                    await AlertMessageHelper.ShowAlert(Resource.NoCameraAccessTitle, Resource.NoCameraAccessMessage, Resource.OK);
                    return null;
                }
            }
            catch (Exception exc)
            {
                if (exc is PermissionException)
                {
                    await AlertMessageHelper.ShowAlert(Resource.NoCameraAccessTitle, Resource.NoCameraAccessMessage, Resource.OK);
                    return null;
                }
                await AlertMessageHelper.ShowAlert("", exc.Message, "");
                return null;
            }

            double fileSize = fileData.Length / 1000000.0;
            if (fileSize > 8)
            {
                await AlertMessageHelper.ShowAlert(string.Empty, Resource.UnacceptableFileSize, Resource.OK);
                return null;
            }

            if (fileData != null && fileData.Length > 0)
            {
                // Captured photos are resized with the JPEG flag on, whatever their file
                // extension.
                var resizedPhoto = MediaService.ResizeImage(fileData, 1080, 1080, true);

                localFile = new LocalFile
                {
                    FullPath = filePath,
                    Data = resizedPhoto
                };

                var imageSource = ImageSource.FromStream(() => new MemoryStream(resizedPhoto));

                localFile.Type = FileTypes.Internal;
                localFile.ImageInternal = imageSource;
            }

            return localFile;
        }

        /// <summary>
        /// Any exception ends in the "No picture selected." alert; the size limit here is applied
        /// to the resized bytes, not the picked ones.
        /// </summary>
        public static async Task<LocalFile> PickPhotoForAttachment()
        {
            byte[] fileData = null;
            string filePath = "";

            LocalFile localFile = null;

            try
            {
                var photo = await MediaPicker.PickPhotoAsync();
                filePath = photo.FileName; ;

                using var fileStream = await photo.OpenReadAsync();
                if (fileStream != null)
                {
                    byte[] buff = new byte[(int)fileStream.Length];
                    await fileStream.ReadExactlyAsync(buff, 0, (int)fileStream.Length);
                    fileData = buff;
                }
                else
                {
                    await AlertMessageHelper.ShowAlert("", "No picture selected.", "");
                    return null;
                }
            }
            catch
            {
                await AlertMessageHelper.ShowAlert("", "No picture selected.", "");
                return null;

            }

            if (fileData != null && fileData.Length > 0)
            {
                // As with camera photos, the JPEG flag is on even when the picked image is a PNG.
                var resizedPhoto = MediaService.ResizeImage(fileData, 1080, 1080, true);

                localFile = new LocalFile
                {
                    FullPath = filePath,
                    Data = resizedPhoto
                };

                var imageSource = ImageSource.FromStream(() => new MemoryStream(resizedPhoto));

                double fileSize = resizedPhoto.Length / 1000000.0;
                if (fileSize > 8)
                {
                    await AlertMessageHelper.ShowAlert(string.Empty, Resource.UnacceptableFileSize, Resource.OK);
                    return null;
                }

                localFile.Type = FileTypes.Internal;
                localFile.ImageInternal = imageSource;
            }

            return localFile;
        }
    }
}
