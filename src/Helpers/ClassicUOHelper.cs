/*
 * Builds paths for the ClassicUO client and its Razor plugin under the install directory,
 * assembles the client's command line, and starts the client. GetClassicUOArgs collects key/value
 * pairs in a LaunchArguments dictionary, which renders them as -key "value" pairs. RunClassicUO
 * checks that the executable exists, starts it from its own folder with those arguments, and turns
 * any failure into a log entry and a message box. Encrypt and Decrypt transform account passwords
 * with a repeating XOR against the machine name, so a stored value decodes correctly only on a
 * machine with the same name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using VallaLia.Models;

namespace VallaLia.Helpers
{
    public class ClassicUOHelper
    {
        public static string GetInstallDir()
        {
            return Path.Combine(VallaLiaHelper.GetInstallDir(), "ClassicUO");
        }

        public static string GetRazorFile()
        {
            return Path.Combine(VallaLiaHelper.GetInstallDir(), "Razor", "CUO", "Razor.exe");
        }

        public static string GetExecutableFile()
        {
            return Path.Combine(VallaLiaHelper.GetInstallDir(), "ClassicUO", "ClassicUO.exe");
        }
        
        public static string GetClientDataFolder()
        {
            return Path.Combine(VallaLiaHelper.GetInstallDir(), "ClassicUO", "Data", "Client");
        }

        public static bool UseClassicUO()
        {
            return VallaLiaHelper.UseClassicUO();
        }

        /// <summary>
        /// Each Append writes one dictionary key, so appending an existing key again replaces its
        /// earlier value.
        /// </summary>
        public static string GetClassicUOArgs(LoginServer server, DortevelAccount account, string forceDriver)
        {
            var launchArgs = new LaunchArguments();

            launchArgs.Append("uopath", VallaLiaHelper.GetInstallDir());
            launchArgs.Append("clientversion", "5.0.8.3");
            launchArgs.Append("ip", server.Host);
            launchArgs.Append("port", server.Port.ToString());

            // Razor is passed as a plugin path only while DisableRazor is false.
            if (!VallaLiaHelper.DisableRazor)
            {
                launchArgs.Append("plugins", GetRazorFile());
            }
            
            launchArgs.Append("skipupdate", "True"); // Skip Upadte DORTEVEL will be handled by launcher
            launchArgs.Append("reconnect", "False");  // Reconnect disabled until server is fixed
            launchArgs.Append("reconnect_time", "30000"); // Reconnect time 30 seconds
            launchArgs.Append("login_music", "False");  // During login play music
            launchArgs.Append("login_music_volume", "0");  // Volume of login music; 0=off
            // A null or empty username or encrypted password is sent as an empty quoted value.
            launchArgs.Append("username", String.IsNullOrEmpty(account.Username) ? "" : account.Username); // User Account Login String
            launchArgs.Append("password_enc", String.IsNullOrEmpty(account.EncPassword) ? "" : account.EncPassword); // User Encrypted Password String
            launchArgs.Append("lastcharactername", ""); // Last Character Name
            launchArgs.Append("last_server_name", ""); // Default last server
            launchArgs.Append("saveaccount", "False"); // Save Account to File? No we handle this
            launchArgs.Append("shard_type", "0"); // 0-UO;1-T-010-a;2-DORTEVEL;3-UO:O:Y
            launchArgs.Append("force_driver", forceDriver); // 0-Auto;1-DirectX;2-Hardware;3-HardwareWorkstation;4-OpenGL;5-Software;6-NullD3D;10-Force DirectX
            launchArgs.Append("encryption", "0"); // Not yet implmented
            launchArgs.Append("use_verdata", "False"); // Use verdata.mul
            launchArgs.Append("profiler", "False"); // False
            launchArgs.Append("autologin", "False"); // False

            return launchArgs.ToString();
        }
        /// <summary>
        /// Starts the client without stored credentials by passing an account whose username and
        /// password are empty.
        /// </summary>
        public static void RunClassicUO(LoginServer server, string forceDriver)
        {
            RunClassicUO(server, new DortevelAccount() { Username = string.Empty, EncPassword = string.Empty }, forceDriver);
        }

        public static void RunClassicUO(LoginServer server, DortevelAccount account, string forceDriver)
        {
            try
            {
                // A missing executable is logged here and then logged again by the catch below,
                // which receives the thrown exception.
                if (!File.Exists(ClassicUOHelper.GetExecutableFile()))
                {
                    LogHelper.LogError("Unable to find " + ClassicUOHelper.GetExecutableFile());
                    throw new Exception("Unable to find " + ClassicUOHelper.GetExecutableFile());
                }

                // The working directory is set to the client's own folder, so relative paths used
                // by the client resolve there.
                Process.Start(new ProcessStartInfo()
                {
                    WorkingDirectory = Path.GetDirectoryName(ClassicUOHelper.GetExecutableFile()),
                    Arguments = ClassicUOHelper.GetClassicUOArgs(server, account, forceDriver),
                    CreateNoWindow = false,
                    FileName = ClassicUOHelper.GetExecutableFile()
                });
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                MessageBox.Show("Unable to open ClassicUO. Please check the path and try again. Check the log for more information. (" + ex.Message + ")", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #region "Account Encryption"
        /// <summary>
        /// Returns "1+" followed by two uppercase hex digits per ASCII byte. Each byte is XORed
        /// with the key character at the same position, and the key repeats. With key "AB" (0x41,
        /// 0x42), "ab" (0x61, 0x62) gives 0x20, 0x20, so the result is "1+2020". Characters outside
        /// ASCII become '?' before the XOR.
        /// </summary>
        public static string Encrypt(string source)
        {
            if (String.IsNullOrEmpty(source))
                return String.Empty;
            var ibuff = Encoding.ASCII.GetBytes(source);
            var i = 0;
            var key = CalculateKey();
            if (key == String.Empty)
                return String.Empty;
            // Capacity is two characters per byte plus the two-character prefix.
            var builder = new StringBuilder((source.Length * 2) + 2);
            builder.Append("1+");// added 1.0.0
            for (var idx = 0; idx < ibuff.Length; ++idx)
            {
                builder.AppendFormat("{0:X2}", (byte)(ibuff[idx] ^ key[i++]));
                if (i >= key.Length)
                    i = 0;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Accepts two formats. Text starting with "1+" is the reverse of Encrypt. Any other text
        /// is read as hex XORed with a counter that starts at half the length of the text.
        /// </summary>
        public static string Decrypt(string source)
        {
            if (String.IsNullOrEmpty(source))
                return String.Empty;
            byte[] obuff = null;
            if ((source.Length > 2) && ((source[0] == '1') && (source[1] == '+')))
            {
                // Allocates (length - 2) / 2 bytes, so "1+2020" gives 2 bytes, and XOR with the
                // same key restores "ab". A pair that is not valid hex, or a single trailing
                // character, is skipped and leaves its byte at zero.
                obuff = new byte[(source.Length - 2) >> 1];
                var i = 0;
                var key = CalculateKey();
                if (key == String.Empty)
                    return String.Empty;
                for (int idx = 2; idx < source.Length; idx += 2)
                {
                    byte value;
                    try
                    {
                        value = Convert.ToByte(source.Substring(idx, 2), 16);
                    }
                    catch
                    {
                        continue;
                    }
                    obuff[(idx - 2) >> 1] = (byte)(value ^ key[i++]);
                    if (i >= key.Length)
                        i = 0;
                }
            }
            else
            {
                // The counter is a byte: it starts at length / 2 truncated to 8 bits and wraps
                // after 255. An 8-character string starts at 4, so its bytes are XORed with 4, 5,
                // 6 and 7 in turn.
                var saveCharacters = (byte)(source.Length >> 1);
                obuff = new byte[saveCharacters];
                for (int idx = 0; idx < source.Length; idx += 2)
                {
                    byte value;
                    try
                    {
                        value = Convert.ToByte(source.Substring(idx, 2), 16);
                    }
                    catch
                    {
                        continue;
                    }
                    obuff[idx >> 1] = (byte)(value ^ saveCharacters++);
                }
            }

            return Encoding.ASCII.GetString(obuff);
        }

        /// <summary>
        /// The key is the computer name, so a value encrypted on one machine decrypts to different
        /// bytes on a machine with another name.
        /// </summary>
        private static string CalculateKey()
        {
            return Environment.MachineName;
        }

        #endregion

    }

    /// <summary>
    /// Keeps one value per key. ToString writes each pair as -key "value" followed by a space, so
    /// the result ends with a space.
    /// </summary>
    internal sealed class LaunchArguments
    {
        public void Append(string key, string value)
        {
            _args[key] = value;
        }

        public override string ToString()
        {
            var strb = new StringBuilder();

            foreach (var kvp in _args)
            {
                strb.AppendFormat("-{0} \"{1}\"", kvp.Key, kvp.Value);
                strb.Append(" ");
            }

            return strb.ToString();
        }

        public void Clear()
        {
            _args.Clear();
        }

        private readonly System.Collections.Generic.Dictionary<string, string> _args = new System.Collections.Generic.Dictionary<string, string>();
    }
}
