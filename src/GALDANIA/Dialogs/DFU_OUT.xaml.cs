using System.Windows;

namespace GALDANIA.Dialogs
{
    /// <summary>
    /// Asks to unplug the device so that it leaves DFU mode.
    /// </summary>
    public partial class DFU_OUT : Window
    {
        public DFU_OUT()
        {
            InitializeComponent();
        }

        void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
