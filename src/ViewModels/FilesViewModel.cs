/*
 * Lets the user browse a Dropbox or Google Drive account folder by folder and pick one file, whose
 * bytes go to the SetSelectedFile subscribers before the page navigates back. The constructor
 * starts authorization for the chosen storage, and the service's OnAuthenticated event triggers
 * the first listing. Browsing state lives in _fullPath and currentStorage. FileSelect changes
 * _fullPath for folder and move-up entries, then rebuilds Files through the matching list method.
 * While a listing or download runs, CanExecuteCommands disables both commands so another selection
 * cannot start on top of it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Enums;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace PelraNor.ViewModels;

public class FilesViewModel : BaseViewModel
{
    private readonly DropBoxService _dropBoxService = new();
    private readonly GoogleDriveService _googleDriveService = new();

    /// <summary>
    /// Set to an empty string when authorization starts; an empty path means the root, where no
    /// move-up entry is shown.
    /// </summary>
    private string _fullPath = "/";
    private ObservableCollection<LocalFile> _files;
    private LocalFile _selectedFile;
    /// <summary>
    /// Decides which service FileSelect lists from or reads from; set once, by Dropbox or
    /// GoogleDrive.
    /// </summary>
    private CloudStorages currentStorage;
    private string _noFilesString = "";

    /// <summary>
    /// A storage value other than Dropbox or GoogleDrive matches neither case, so no authorization
    /// starts and Files stays null.
    /// </summary>
    public FilesViewModel(CloudStorages cloudStorage)
    {
        FileSelectCommand = new Command<LocalFile>(FileSelect, x => _canExecuteCommands);
        CancelCommand = new Command(Cancel, () => _canExecuteCommands);

        switch (cloudStorage)
        {
            case CloudStorages.Dropbox:
                Dropbox();
                break;
            case CloudStorages.GoogleDrive:
                GoogleDrive();
                break;
        }
    }

    public ICommand FileSelectCommand { get; protected set; }
    public ICommand CancelCommand { get; protected set; }

    public ObservableCollection<LocalFile> Files
    {
        get => _files;
        set
        {
            _files = value;
            OnPropertyChanged(nameof(Files));
        }
    }

    public LocalFile SelectedFile
    {
        get => _selectedFile;
        set
        {
            if (_selectedFile == value) return;
            _selectedFile = value;
            OnPropertyChanged(nameof(SelectedFile));
        }
    }

    public string NoFilesString
    {
        get => _noFilesString;
        set => SetProperty(ref _noFilesString, value);
    }

    /// <summary>
    /// Raised with the picked file, its Data already filled, just before the page navigates back.
    /// </summary>
    public event SetSelectedFileEventHandler SetSelectedFile;

    public delegate void SetSelectedFileEventHandler(LocalFile file);

    private async void Dropbox()
    {
        currentStorage = CloudStorages.Dropbox;
        _fullPath = "";

        // The listing starts only when the service raises OnAuthenticated, not directly after
        // Authorize returns.
        _dropBoxService.OnAuthenticated += DropboxGetFilesList;

        IsBusy = true;
        await _dropBoxService.Authorize();
        IsBusy = false;
    }

    private async void DropboxGetFilesList()
    {
        if (!Conn) return;

        CanExecuteCommands(false);
        IsBusy = true;
        Files = new ObservableCollection<LocalFile>();

        // Only below the root, this entry at the top lets FileSelect climb one level.
        if (!string.IsNullOrEmpty(_fullPath))
            Files.Add(new LocalFile { Type = FileTypes.MoveUp });

        var files = await _dropBoxService.ListFiles(_fullPath);

        // Folders sort before files because true orders above false in a descending sort, and each
        // group is then sorted by name. Dropbox entries keep their lowercase path as FullPath,
        // which FileSelect later uses as the new _fullPath or as the path to read.
        foreach (var item in files.OrderByDescending(it => it.IsFolder).ThenBy(it => it.Name))
            Files.Add(new LocalFile
            {
                Type = item.IsFolder ? FileTypes.Folder : FileTypes.File,
                LocalName = item.Name,
                FullPath = item.PathLower
            });

        // The move-up entry counts too, so the message appears only for an empty root.
        NoFilesString = Files.Count > 0 ? string.Empty : "No files in storage";

        IsBusy = false;
        CanExecuteCommands(true);
    }

    private void GoogleDrive()
    {
        currentStorage = CloudStorages.GoogleDrive;
        _fullPath = "";

        _googleDriveService.OnAuthenticated += GoogleDriveGetFilesList;

        IsBusy = true;
        _googleDriveService.Authorize();
        IsBusy = false;
    }

    private async void GoogleDriveGetFilesList()
    {
        if (!Conn) return;

        CanExecuteCommands(false);
        IsBusy = true;
        Files = new ObservableCollection<LocalFile>();

        // For Google Drive, _fullPath is a chain of folder ids, e.g. "/id1/id2"; only the last id,
        // "id2", is sent to the service, and an empty id lists the root.
        var currentFolder = "";
        if (!string.IsNullOrEmpty(_fullPath))
        {
            Files.Add(new LocalFile { Type = FileTypes.MoveUp });
            currentFolder = _fullPath.Substring(_fullPath.LastIndexOf('/') + 1);
        }

        var files = await _googleDriveService.ListFiles(currentFolder);

        // Same ordering as the Dropbox list, but FullPath holds the item's Id, which later
        // identifies the folder to open or the file to read.
        foreach (var item in files.OrderByDescending(it => it.IsFolder).ThenBy(it => it.Name))
            Files.Add(new LocalFile
            {
                Type = item.IsFolder ? FileTypes.Folder : FileTypes.File,
                LocalName = item.Name,
                FullPath = item.Id
            });

        NoFilesString = Files.Count > 0 ? string.Empty : "No files in storage";

        IsBusy = false;
        CanExecuteCommands(true);
    }

    private async void FileSelect(LocalFile File)
    {
        if (!Conn) return;

        SelectedFile = File;
        // Moving up trims the last segment: "/a/b" has its last '/' at index 2 and becomes "/a";
        // "/a" has it at 0 and becomes the root, "". Both storages build "/"-joined paths, so one
        // rule serves both.
        if (SelectedFile.Type == FileTypes.MoveUp && _fullPath != "")
        {
            var positionOfLastDelimeter = _fullPath.LastIndexOf('/');
            _fullPath = positionOfLastDelimeter == 0 ? "" : _fullPath[..positionOfLastDelimeter];

            if (currentStorage == CloudStorages.Dropbox)
                DropboxGetFilesList();
            else if (currentStorage == CloudStorages.GoogleDrive) GoogleDriveGetFilesList();
        }
        else if (SelectedFile.Type == FileTypes.Folder)
        {
            if (currentStorage == CloudStorages.Dropbox)
            {
                // Dropbox paths are absolute, so the folder's own path replaces _fullPath.
                _fullPath = SelectedFile.FullPath;
                DropboxGetFilesList();
            }
            else if (currentStorage == CloudStorages.GoogleDrive)
            {
                // Google ids are appended: "" becomes "/id1", then "/id1/id2".
                _fullPath += "/" + SelectedFile.FullPath;
                GoogleDriveGetFilesList();
            }
        }
        else if (SelectedFile.Type == FileTypes.File)
        {
            if (currentStorage == CloudStorages.Dropbox)
            {
                // Commands stay disabled during the download, so no second selection runs
                // meanwhile.
                CanExecuteCommands(false);
                IsBusy = true;

                var dbFileData = await _dropBoxService.ReadFile(SelectedFile.FullPath);

                IsBusy = false;
                CanExecuteCommands(true);

                if (dbFileData != null)
                    SelectedFile.Data = dbFileData;
                else
                {
                    await AlertMessageHelper.ShowAlert("",
                        "Error loading file from DropBox, please try again", "");
                    return;
                }
            }
            else if (currentStorage == CloudStorages.GoogleDrive)
            {
                CanExecuteCommands(false);
                IsBusy = true;

                var fileData = await _googleDriveService.ReadFile(SelectedFile.FullPath);

                IsBusy = false;
                CanExecuteCommands(true);

                if (fileData != null)
                    SelectedFile.Data = fileData;
                else
                {
                    await AlertMessageHelper.ShowAlert("",
                        "Error loading file from Google Drive, please try again", "");
                    return;
                }
            }


            // A failed read stays on this page, so the user can try again.
            SetSelectedFile?.Invoke(SelectedFile);
            // The event fires first, so subscribers hold the file before this page is left.
            NavigationManager.NavigateBack();
        }
    }

    private void Cancel()
    {
        Back();
    }

    /// <summary>
    /// Does nothing when Conn is false; otherwise commands are disabled around the navigation call.
    /// </summary>
    public void Back()
    {
        if (!Conn) return;

        CanExecuteCommands(false);

        NavigationManager.NavigateBack();

        CanExecuteCommands(true);
    }


    /// <summary>
    /// Sets the flag read by both commands' can-execute delegates and raises ChangeCanExecute so
    /// bound controls refresh; the casts rely on the constructor having created both as Command
    /// objects.
    /// </summary>
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)FileSelectCommand).ChangeCanExecute();
        ((Command)CancelCommand).ChangeCanExecute();
    }
}
