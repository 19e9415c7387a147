using System;
using System.Windows;

namespace GALDANIA
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();
            base.OnStartup(e);
        }

        /// <summary>
        /// Puts the dictionary of the saved language ("Chinese", "English" or "Japan") in place of
        /// the current one.
        /// </summary>
        public static void UpdateLanguage()
        {
            ResourceDictionary dictionary = new ResourceDictionary { Source = new Uri("Languages/" + GALDANIA.Properties.Settings.Default.language + ".xaml", UriKind.Relative) };
            Current.Resources.MergedDictionaries.Clear();
            Current.Resources.MergedDictionaries.Add(dictionary);
        }
    }
}
