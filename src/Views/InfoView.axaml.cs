/*
 * Avalonia user control code-behind that only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia;
using App.ViewModels;
using CommunityToolkit.Mvvm.Messaging;

namespace App.Views;

public partial class InfoView: UserControl
{
    public InfoView()
    {
        // Builds the XAML-declared child controls.
        InitializeComponent();
    }
}
