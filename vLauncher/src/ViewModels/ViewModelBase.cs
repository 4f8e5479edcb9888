/*
 * Abstract base letting derived view models notify PropertyChanged subscribers by property name
 * through RaisePropertyChanged.
 */
using System.ComponentModel;

namespace vLauncher.ViewModels;

public abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void RaisePropertyChanged(string property)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
