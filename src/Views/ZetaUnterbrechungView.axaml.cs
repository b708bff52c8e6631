/*
 * Code-behind that only loads this view's XAML markup.
 */
using Avalonia.Controls;

namespace App.Views
{
    public partial class ZetaUnterbrechungView : UserControl
    {
        public ZetaUnterbrechungView()
        {
            InitializeComponent();
        }
    }
}
