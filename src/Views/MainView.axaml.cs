/*
 * Binds the view to the shared MainViewModel instance, passes it the hosting TopLevel once loaded
 * before starting its async setup, and calls SidebarAction(false) when the primary view is tapped
 * or focused.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using App.ViewModels;

namespace App.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();
        DataContext = MainViewModel.Instanz;
        Loaded += async (sender, e) =>
        {
            // GetTopLevel finds the host only once the control is attached, so this runs on Loaded
            // rather than in the constructor.
            MainViewModel.Instanz.TopLevel = TopLevel.GetTopLevel(this);
            await MainViewModel.Instanz.InitAsync();
        };
    }
    private async void PrimaryView_Tapped(object? sender, TappedEventArgs e)
    {
        await MainViewModel.Instanz.SidebarAction(false);
    }
    private async void PrimaryView_GotFocus(object? sender, GotFocusEventArgs e)
    {
        await MainViewModel.Instanz.SidebarAction(false);
    }
}
