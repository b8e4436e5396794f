/*
 * Locates and starts the standalone Razor executable in the install directory's Razor\OSI folder,
 * and can register Windows compatibility flags for it. RunRazor logs the problem and returns when
 * the file is missing, and shows a message box for any other failure to start it.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace VallaLia.Helpers
{
    public class RazorHelper
    {
        

        /// <summary>
        /// 64-bit Windows keeps the registry keys of 32-bit programs under Wow6432Node, which is
        /// why there are two paths.
        /// </summary>
        public static string RazorLocalMachineRegistryPath
        {
            get
            {
                return System.Environment.Is64BitOperatingSystem
                    ? @"SOFTWARE\Wow6432Node\Razor"
                    : @"SOFTWARE\Razor";
            }
        }

        public static string GetInstallDir()
        {
            return Path.Combine(VallaLiaHelper.GetInstallDir(), "Razor", "OSI");
        }

        public static string GetExecutablePath()
        {
            return Path.Combine(VallaLiaHelper.GetInstallDir(), "Razor", "OSI", "Razor.exe");
        }

        public static void SetRazorCompatibilityMode()
        {
            // Writes to the per-user AppCompatFlags Layers key, in a value named by the
            // executable's full path. The data asks Windows to run the program as administrator in
            // Windows XP SP2 compatibility mode.
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers", RazorHelper.GetExecutablePath(), "~ RUNASADMIN WINXPSP2");
        }

        public static void RunRazor()
        {
            try
            {
                var file = GetExecutablePath();
                if (!File.Exists(file))
                {
                    LogHelper.LogError("Unable to find " + file);
                    return;
                }
                
                // Disposing the Process object at the end of the block releases only the handle;
                // the started Razor keeps running.
                using var process = new Process()
                {
                    StartInfo =
                    {
                        FileName = GetExecutablePath(),
                        WorkingDirectory = Path.GetDirectoryName(file)
                    }
                };
                process.Start();
            }
            catch (System.Exception ex)
            {
                LogHelper.LogError(ex.Message);
                MessageBox.Show("Unable to open Razor. Check the log for more information.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
