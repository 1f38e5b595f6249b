/*
 * Maps a view model to its view by name. Any ViewModelBase matches, and Build replaces "ViewModel"
 * with "View" in the full type name, so VelraNo.ViewModels.AiViewModel becomes
 * VelraNo.Views.AiView. That type is created if found; otherwise a "Not Found" text block is
 * returned.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using VelraNo.ViewModels;

namespace VelraNo;

public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
            return null;
        
        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }

        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
