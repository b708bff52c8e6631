/*
 * Code-behind for a user control that loads its XAML layout when constructed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace App.ViewModels;

public partial class BackArrow : UserControl
{
    public BackArrow()
    {
        InitializeComponent();
    }
}
