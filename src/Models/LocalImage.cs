/*
 * Holds an image's raw bytes, its display source and a rotation angle for binding. The ImageSource
 * and RotationDegree setters raise PropertyChanged even when the value is unchanged, while
 * FileData raises nothing.
 */
using System.ComponentModel;

using Microsoft.Maui.Controls;

namespace PelraNor.Models;

public class LocalImage : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    public byte[] FileData { get; set; }

    private ImageSource _imageSource;
    public ImageSource ImageSource
    {
        get { return _imageSource; }
        set { _imageSource = value; OnPropertyChanged("ImageSource"); }
    }

    private int _rotationDegree;
    public int RotationDegree
    {
        get { return _rotationDegree; }
        set { _rotationDegree = value; OnPropertyChanged("RotationDegree"); }
    }

    protected void OnPropertyChanged(string propName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }
}
