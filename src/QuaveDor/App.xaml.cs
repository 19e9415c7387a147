using System;
using System.Threading;
using System.Windows;

namespace QuaveDor
{
    public partial class App : Application
    {
        /// <summary>
        /// MainWindow reads its texts from the application's resources: the Chinese set when the
        /// current culture is zh-CN, the English one otherwise.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            string strings = Thread.CurrentThread.CurrentCulture.Name == "zh-CN" ? "Strings.zh-CN.xaml" : "Strings.en-US.xaml";
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(strings, UriKind.Relative) });
            base.OnStartup(e);
        }
    }
}
