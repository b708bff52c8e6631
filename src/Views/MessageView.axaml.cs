/*
 * Code-behind that only loads this view's XAML markup.
 */
using Avalonia.Controls;

namespace App.Views;

public partial class MessageView : UserControl
{
    public MessageView()
    {
        InitializeComponent();
    }
}
