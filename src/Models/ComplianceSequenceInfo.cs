/*
 * Describes one step in a compliance sequence: the linked keys, the action type and date, note,
 * fine, location and certified-print flag. It also holds an attached file in several forms: a file
 * name, base64 image and file fields, a local file name and an offline file. IsChanged and IsAdded
 * start false and Status starts at 0. AttachedThumbnail turns the file name into a cached icon.
 */
using PelraNor.Helpers;
using Microsoft.Maui.Controls;
using System;
using System.IO;

namespace PelraNor.Models
{
    public class ComplianceSequenceInfo
    {
        public int ComplianceSequenceKey { get; set; }

        public DateTime Created { get; set; }

        public int ComplianceKey { get; set; }

        public int ComplianceDefinitionSequenceKey { get; set; }

        public string? Name { get; set; }

        public int EmployeeKey { get; set; }

        public int ActionType { get; set; }

        public string? Note { get; set; }

        public DateTime ActionDate { get; set; }

        public double Fine { get; set; }

        public bool PrintCertified { get; set; }

        public string? Location { get; set; }

        public DateTime LastModified { get; set; }

        public string? FileName { get; set; }

        public string? ImageBase64 { get; set; }

        public string? AttechedFileBase64 { get; set; }

        public bool IsChanged { get; set; } = false;

        public bool IsAdded { get; set; } = false;

        /// <summary>
        /// Returns null without a file name. Otherwise it lowercases the extension: .jpg and .jpeg
        /// share the JPG icon, .png and .pdf get their own, and anything else gets the generic file
        /// icon. For example, "photo.JPEG" becomes ".jpeg".
        /// </summary>
        public ImageSource? AttachedThumbnail
        {
            get
            {
                if (string.IsNullOrEmpty(FileName))
                {
                    return null;
                }

                return $"{Path.GetExtension(FileName).ToLower()}" switch
                {
                    ".jpg" => ImagesCache.JpgImage,
                    ".jpeg" => ImagesCache.JpgImage,
                    ".png" => ImagesCache.PngImage,
                    ".pdf" => ImagesCache.Pdf2Image,
                    _ => ImagesCache.FileImage,
                };
            }
        }

        /// <summary>
        /// Starts as an empty string, unlike OfflineFile, which starts null.
        /// </summary>
        public string LocalAttachFileName { get; set; } = "";
        public string? OfflineFile { get; set; }

        public int Status { get; set; } = 0;

        /// <summary>
        /// Guid and PhotoStamp both default to empty strings.
        /// </summary>
        public string Guid { get; set; } = "";

        public string PhotoStamp { get; set; } = "";
    }
}
