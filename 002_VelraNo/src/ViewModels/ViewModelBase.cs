/*
 * Base for page view models, supplying change notification and empty activation hooks to override.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.ViewModels;

public class ViewModelBase : ObservableObject
{
    public virtual void OnPageActivated()
    {
    }

    public virtual void OnPageDeactivated()
    {
    }
}
