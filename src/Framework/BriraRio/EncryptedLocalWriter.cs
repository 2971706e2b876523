namespace BrataRen.Framework.BriraRio.SDK
{
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Rewrites a file with AES-encrypted text lines. The lines go to a temporary file that replaces the target on
    /// Close, so a crash while writing leaves the previous file intact.
    /// </summary>
    class EncryptedLocalWriter
    {
        private readonly string path;
        private readonly string tempPath;
        private readonly Aes aes;
        private readonly StreamWriter writer;

        public EncryptedLocalWriter(string i_path, string i_key, byte[] i_iv)
        {
            path = i_path;
            tempPath = i_path + ".tmp";
            string directory = Path.GetDirectoryName(i_path);
            if (!string.IsNullOrEmpty(directory)) {
                Directory.CreateDirectory(directory);
            }
            aes = EncryptedLocalReader.CreateAes(i_key, i_iv);
            // FileMode.Create truncates a temporary file left by an interrupted write.
            FileStream file = new FileStream(tempPath, FileMode.Create, FileAccess.Write);
            CryptoStream crypto = new CryptoStream(file, aes.CreateEncryptor(), CryptoStreamMode.Write);
            writer = new StreamWriter(crypto, new UTF8Encoding(false));
        }

        public void WriteLine(string i_line)
        {
            writer.WriteLine(i_line);
        }

        public void Close()
        {
            // Closing first flushes the final padded block and releases the file. Only then is the
            // complete temporary file moved over the target, replacing it.
            writer.Close();
            aes.Dispose();
            File.Move(tempPath, path, true);
        }
    }
}
