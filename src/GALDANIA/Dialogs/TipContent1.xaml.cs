using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace GALDANIA.Dialogs
{
    /// <summary>
    /// The recovery guide after a failed update, from the picture in gifPath.
    /// </summary>
    public partial class TipContent1 : Window
    {
        public TipContent1(string gifPath, int setup, int currentUpdateDevice, bool superMode)
        {
            InitializeComponent();
            // The device is the one flashed: in super mode currentUpdateDevice (1 headset, 2 base
            // station, others a controller), otherwise the step's.
            Device.SetResourceReference(TextBlock.TextProperty, Tip.StepDevice(superMode ? currentUpdateDevice - 1 : setup));
            if (File.Exists(gifPath))
            {
                Guide.Source = new BitmapImage(new Uri(gifPath));
            }
        }

        void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
