/*
 * Displays the running assembly's version in a small dialog that its button closes.
 */
using System;
using System.Reflection;
using System.Windows;

namespace League_and_Elo_Tracker
{
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            Version? version = Assembly.GetExecutingAssembly().GetName().Version;
            VersionText.Text = version is not null
                ? $"Version {version.Major}.{version.Minor}.{version.Build}"
                : "Version unknown";
        }

        // ---- Close ----

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
