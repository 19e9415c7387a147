using System;
using System.Windows;
using System.Windows.Controls;

namespace GALDANIA.Dialogs
{
    /// <summary>
    /// Tells that the device found is not the one the current step wants. One is shown at a time.
    /// </summary>
    public partial class Tip : Window
    {
        static Tip instance;

        Tip()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The Tip on screen, or a new one when none is.
        /// </summary>
        public static Tip CreateInstance()
        {
            if (instance == null)
            {
                instance = new Tip();
            }
            return instance;
        }

        /// <summary>
        /// setup is the step's device: 0 headset, 1 base station, 2 and 3 controllers, 8 any.
        /// type is the device found: 1 base station, 2 headset, 3 controller, 4 all-in-one
        /// headset, 8 several devices or one in DFU mode.
        /// </summary>
        public void SetTip(int setup, int type)
        {
            Wanted.SetResourceReference(TextBlock.TextProperty, setup == 8 ? "Device_any" : StepDevice(setup));
            Found.SetResourceReference(TextBlock.TextProperty, type == 1 ? "Device_base" : type == 2 ? "Device_hmd" : type == 3 ? "Device_controller" : type == 4 ? "Device_air" : "Device_several");
        }

        /// <summary>
        /// The resource key of a step's device: 0 headset, 1 base station, any other a controller.
        /// </summary>
        internal static string StepDevice(int setup)
        {
            return setup == 0 ? "Device_hmd" : setup == 1 ? "Device_base" : "Device_controller";
        }

        void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            instance = null;
            base.OnClosed(e);
        }
    }
}
