using System;
using System.Windows;
using Microsoft.Phone.Controls;

namespace FlashlightXT
{
    public partial class App : Application
    {
        /// <summary>
        /// The settings every page reads and writes. Changes are kept only once committed, which
        /// happens when the app closes or is left.
        /// </summary>
        public static SettingsStore UserSettings { get; private set; }

        /// <summary>
        /// The frame that hosts the app's pages; MainPage listens to its lock-screen events.
        /// </summary>
        public static PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            UserSettings = new SettingsStore();

            InitializeComponent();

            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }

        // Closing (Back on the main page) and Deactivated (the app is left) are the last moments
        // the settings can be saved before the process may end.
        private void Application_Closing(object sender, EventArgs e)
        {
            UserSettings.Commit();
        }

        private void Application_Deactivated(object sender, EventArgs e)
        {
            UserSettings.Commit();
        }
    }
}
