using CommunityToolkit.Mvvm.ComponentModel;

namespace Manager.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged for the views bound to a view model.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject
    {
    }
}
