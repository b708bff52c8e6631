/*
 * Turns a view-model instance into a new view control by renaming its type, and binds the
 * view-model as that control's DataContext.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace App.ViewModels;

public class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        if (data is null)
            return null;

        // Every "ViewModel" in the full name is replaced, so App.ViewModels.MainViewModel becomes
        // App.Views.MainView.
        var viewType = Type.GetType(data!.GetType().FullName!.Replace("ViewModel", "View"));
        if (viewType is not null)
        {
            var control = (UserControl)Activator.CreateInstance(viewType)!;
            control.DataContext = data;
            return control;
        }

        return null;
    }
    
    /// <summary>
    /// Only ViewModelBase instances are handed to Build.
    /// </summary>
    public bool Match(object? data) => data is ViewModelBase;
}
