/*
 * Avalonia user control whose constructor loads its markup-defined layout via InitializeComponent.
 */
using Avalonia.Controls;

namespace App.Views;

public partial class MenuView : UserControl
{
    public MenuView()
    {
        InitializeComponent();
    }
}
