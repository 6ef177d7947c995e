using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Moves secrets between string and SecureString, and encrypts them for storage with AES-GCM
    /// under a random key kept in secrets/settings.key under the data root.
    /// </summary>
    public static class SecureStringExt
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private static readonly object KeyLock = new();

        public static SecureString ToSecureString(this string input)
        {
            return ToSecureString(null, input);
        }

        /// <summary>
        /// Appends input to target (a new SecureString when target is null) and returns it read-only.
        /// </summary>
        public static SecureString ToSecureString(this SecureString target, string input)
        {
            SecureString secure = target ?? new SecureString();
            foreach (char c in input ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(this SecureString input)
        {
            if (input == null || input.Length == 0)
            {
                return string.Empty;
            }
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(input);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        /// <summary>
        /// Base64 of nonce, tag and cipher text; an empty secret gives an empty string.
        /// </summary>
        public static string EncryptString(this SecureString input)
        {
            byte[] plain = Encoding.UTF8.GetBytes(input.ToInsecureString());
            if (plain.Length == 0)
            {
                return string.Empty;
            }
            byte[] data = new byte[NonceSize + TagSize + plain.Length];
            Span<byte> nonce = data.AsSpan(0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            using AesGcm aes = new(GetKey(), TagSize);
            aes.Encrypt(nonce, plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses EncryptString; throws CryptographicException when the text was not encrypted
        /// with this data root's key.
        /// </summary>
        public static SecureString DecryptString(this string encryptedData)
        {
            if (string.IsNullOrEmpty(encryptedData))
            {
                return ToSecureString(null, string.Empty);
            }
            byte[] data = Convert.FromBase64String(encryptedData);
            if (data.Length <= NonceSize + TagSize)
            {
                throw new CryptographicException("The encrypted value is too short.");
            }
            byte[] plain = new byte[data.Length - NonceSize - TagSize];
            using AesGcm aes = new(GetKey(), TagSize);
            aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
            return ToSecureString(null, Encoding.UTF8.GetString(plain));
        }

        /// <summary>
        /// Reads the key file, created with a new random key when missing.
        /// </summary>
        private static byte[] GetKey()
        {
            lock (KeyLock)
            {
                string path = PathHelper.GetPersistentPath("secrets", "settings.key");
                if (!File.Exists(path))
                {
                    File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(32));
                    if (!OperatingSystem.IsWindows())
                    {
                        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                    }
                }
                return File.ReadAllBytes(path);
            }
        }
    }
}
