/*
 * Models the file entries shown in lists. LocalFile holds a path, display name and document
 * metadata, and marks the runtime-only fields [JsonIgnore] so Newtonsoft.Json skips them. Those
 * fields are raw data, type, image, colour and change flags. BindableLocalFile copies part of a
 * LocalFile for list binding. LocalFilesList groups those copies under a description and swaps its
 * plus/minus icon when expanded.
 */
using System.Collections.ObjectModel;
using System.Net;
using PelraNor.Enums;
using PelraNor.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using Newtonsoft.Json;


namespace PelraNor.Models;

public class LocalFile
{
    public string FullPath { get; set; }
    public string LocalName { get; set; }
    /// <summary>
    /// A non-empty LocalName wins; otherwise the last path segment is URL-decoded, so FullPath
    /// "docs/My%20Doc.pdf" yields "My Doc.pdf".
    /// </summary>
    public string Name => !string.IsNullOrEmpty(LocalName) ? LocalName : WebUtility.UrlDecode(Path.GetFileName(FullPath));
    [JsonIgnore]
    public byte[] Data { get; set; }
    [JsonIgnore]
    public FileTypes Type { get; set; }
    public string DocumentType { get; set; }
    [JsonIgnore]
    public ImageSource ImageInternal { get; set; }
    [JsonIgnore]
    public ImageSource Image
    {
        get
        {
            // File and Folder fall back to cached icons when ImageInternal is null, MoveUp always
            // uses the arrow icon, and Internal can return null.
            switch (Type)
            {
                case FileTypes.File: return ImageInternal ?? ImagesCache.FileImage;
                case FileTypes.Folder: return ImageInternal ?? ImagesCache.FolderImage;
                case FileTypes.MoveUp: return ImagesCache.ArrowupImage;
                case FileTypes.Internal: return ImageInternal;
                default: return null;
            }
        }
    }
    public DateTime? Modified { get; set; } = null;
    public string ModifiedBy { get; set; }
    public double Height { get; set; }
    public DateTime? OriginalDocumentDate { get; set; }
    public string Address { get; set; }
    [JsonIgnore]
    public Color BackgroundColor { get; set; }
    [JsonIgnore]
    public bool HasChanged { get; set; }

    [JsonIgnore]
    public bool CanBeDeleted { get; set; } = true;  // По умолчанию разрешено
}

public class LocalFilesList : ViewModels.BindabbleBase  // Added so that the [+]/[-] sign could be changed on getting a response from the server
{
    private bool _isExpanded = false;

    public ImageSource Image => IsExpanded ? ImagesCache.MinusForListsImage : ImagesCache.PlusForListsImage;
    public bool HasChanged { get; set; }
    public string Description { get; set; }

    /// <summary>
    /// Image is computed from IsExpanded and has no setter, so its change must be raised here for
    /// bindings to refresh the icon.
    /// </summary>
    public bool IsExpanded { get => _isExpanded; set { SetProperty(ref _isExpanded, value); OnPropertyChanged("Image"); } }

    public ObservableCollection<BindableLocalFile> LocalFiles { get; } = new ObservableCollection<BindableLocalFile>();
}


public class BindableLocalFile : LocalFile
{
    public BindableLocalFile()
    { }
    /// <summary>
    /// Only these seven properties are copied; Data, Height, Address, OriginalDocumentDate,
    /// BackgroundColor and HasChanged stay at defaults, and CanBeDeleted stays true.
    /// </summary>
    public BindableLocalFile(LocalFile source)
    {
        DocumentType = source.DocumentType;
        FullPath = source.FullPath;
        ImageInternal = source.ImageInternal;
        LocalName = source.LocalName;
        Modified = source.Modified;
        ModifiedBy = source.ModifiedBy;
        Type = source.Type;
    }

    public bool IsVisible { get; set; } // visibility in ListView
    public ImageSource FileImage => ImagesCache.FileImage;
}
