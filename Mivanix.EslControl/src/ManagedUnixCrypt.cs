using System.Runtime.InteropServices;

namespace Mivanix.EslControl
{
    /// <summary>
    /// crypt(3) of the system's libcrypt: hashes a password the way /etc/shadow holds it, with the
    /// algorithm and salt of a setting such as "$6$salt".
    /// </summary>
    public static class ManagedUnixCrypt
    {
        [DllImport("libcrypt.so.1", EntryPoint = "crypt", CharSet = CharSet.Ansi)]
        private static extern IntPtr NativeCrypt(string key, string setting);

        private static readonly object Lock = new object();

        /// <summary>
        /// The hash "$id$salt$hash" of the password; empty when the setting is not accepted.
        /// </summary>
        public static string Crypt(string password, string setting)
        {
            lock (Lock)
            {
                string result = Marshal.PtrToStringAnsi(NativeCrypt(password ?? string.Empty, setting ?? string.Empty));
                return result == null || result.StartsWith('*') ? string.Empty : result;
            }
        }
    }
}
