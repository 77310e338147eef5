/*
 * Maps one architectural note from JSON and derives an icon for its attached file. The
 * JsonProperty attributes bind JSON names such as an_Note and an_FileName to these properties, so
 * renaming a property leaves the JSON format unchanged.
 */
using PelraNor.Helpers;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System;
using System.IO;

namespace PelraNor.Models
{
    public class ArchitecturalNote
    {
        [JsonProperty("ArchitecturalNoteKey")]
        public int ArchitecturalNoteKey { get; set; }

        [JsonProperty("an_Created")]
        public DateTime Created { get; set; }

        [JsonProperty("ArchitecturalKey")]
        public int ArchitecturalKey { get; set; }

        [JsonProperty("EmployeeKey")]
        public int EmployeeKey { get; set; }

        [JsonProperty("an_Note")]
        public string? Note { get; set; }

        [JsonProperty("an_Entered")]
        public DateTime Entered { get; set; }

        [JsonProperty("an_FileName")]
        public string? FileName {  get; set; }

        /// <summary>
        /// Returns null when no file name is set. Otherwise it lowercases the extension and picks a
        /// cached icon, so "Plan.PDF" gives ".pdf" and the PDF icon. Any extension not listed falls
        /// back to the generic file icon.
        /// </summary>
        public ImageSource? AttachedThumbnail
        {
            get
            {
                if (string.IsNullOrEmpty(FileName))
                {
                    return null;
                }

                // ".jpg" and ".jpeg" both map to the same JPG icon.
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
    }
}
