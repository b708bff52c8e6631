/*
 * Avalonia user control code-behind whose constructor only builds its markup-defined content.
 */
using Avalonia.Controls;

namespace App.Views
{
    public partial class ZetaView : UserControl
    {
        public ZetaView()
        {
            InitializeComponent();
        }
    }
}
