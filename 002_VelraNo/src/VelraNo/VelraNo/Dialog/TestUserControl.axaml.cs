/*
 * UserControl whose constructor only loads its markup through InitializeComponent.
 */
using Avalonia.Controls;

namespace VelraNo.Dialog
{
    public partial class TestUserControl : UserControl
    {
        public TestUserControl()
        {
            InitializeComponent();
        }
    }
}
