/*
 * Code-behind for the about dialog: it shows the version number stored in the executing assembly
 * and hands link targets to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;
using VallaLia.Helpers;

namespace VallaLia
{
    public partial class AboutWindow
    {
        public AboutWindow()
        {
            InitializeComponent();

            // The version is read from the assembly's metadata, so the text always matches
            // whatever version the build stamped.
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            ProductVersion.Text = "ClassicUO Launcher version " + version;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.launcher.example");
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the URI carried by the hyperlink's own event, not a fixed address as
            // Hyperlink_Click does.
            Process.Start(e.Uri.ToString());
        }
    }
}
