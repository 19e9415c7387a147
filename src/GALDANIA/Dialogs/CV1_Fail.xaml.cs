using System.Windows;

namespace GALDANIA.Dialogs
{
    /// <summary>
    /// Tells that the CV1 device's update failed.
    /// </summary>
    public partial class CV1_Fail : Window
    {
        public CV1_Fail()
        {
            InitializeComponent();
        }

        void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
