namespace BrataRen.Framework.BriraRio.SDK
{
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Reads the text lines of a file written by EncryptedLocalWriter. Throws when the file is absent.
    /// </summary>
    class EncryptedLocalReader
    {
        private readonly Aes aes;
        private readonly StreamReader reader;

        public EncryptedLocalReader(string i_path, string i_key, byte[] i_iv)
        {
            // FileMode.Open throws when the file is absent, and LoadFromFile catches that as a
            // failed load.
            FileStream file = new FileStream(i_path, FileMode.Open, FileAccess.Read);
            aes = CreateAes(i_key, i_iv);
            CryptoStream crypto = new CryptoStream(file, aes.CreateDecryptor(), CryptoStreamMode.Read);
            reader = new StreamReader(crypto, Encoding.UTF8);
        }

        /// <summary>The next line, or null at the end of the file.</summary>
        public string ReadLine()
        {
            return reader.ReadLine();
        }

        public void Close()
        {
            reader.Close();
            aes.Dispose();
        }

        /// <summary>AES-256-CBC with the SHA-256 of the key text as key.</summary>
        internal static Aes CreateAes(string i_key, byte[] i_iv)
        {
            // SHA-256 always yields 32 bytes, so any key text gives AES-256. The writer builds its
            // cipher here too; changing any setting makes existing buffer files unreadable.
            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(i_key));
            aes.IV = i_iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}
