/*
 * Shows a MahApps Metro message dialog over the application's main window. The main window must be
 * a MetroWindow, because otherwise the cast throws an InvalidCastException.
 */
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace VallaLia.Helpers
{
    public static class InfoBox
    {
        public static async Task<MessageDialogResult> ShowMessageAsync(string title, string message,
                                                                       MessageDialogStyle style = MessageDialogStyle.Affirmative,
                                                                       MetroDialogSettings settings = null)
        {
            return await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, title, message, style, settings);
        }
    }
}
