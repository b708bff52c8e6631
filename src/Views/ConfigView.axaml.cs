/*
 * User control that loads its markup and, each time it leaves the visual tree, asynchronously
 * saves the shared view model's data.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using App.ViewModels;


namespace App.Views;

public partial class ConfigView : UserControl
{
    public ConfigView()
    {
        InitializeComponent();
        DetachedFromVisualTree += async (_, _) =>
        {
            await MainViewModel.Instanz.Data.SaveAsync(false);
        }; 
    }
}
