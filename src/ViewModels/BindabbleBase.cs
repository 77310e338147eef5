/*
 * Implements INotifyPropertyChanged for the view models. SetProperty stores a value and raises
 * PropertyChanged only when the value differs under the type's default equality, and runs
 * onChanged before raising the event.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelraNor.ViewModels;

public class BindabbleBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
    {
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
            return false;

        backingStore = value;
        onChanged?.Invoke();
        OnPropertyChanged(propertyName);
        return true;
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
