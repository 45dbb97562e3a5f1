// Stand-in for the outside CryptLib AES helper: SHA-256 key derivation and AES-256-CBC (PKCS7) over the framework's Aes.
using System;
using System.Security.Cryptography;
using System.Text;

public class CryptLib
{
    /// <summary>Hex SHA-256 of the UTF-8 text, cut to length characters.</summary>
    public static string getHashSha256(string text, int length)
    {
        using (SHA256 sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
            StringBuilder hex = new StringBuilder();
            foreach (byte b in hash)
                hex.Append(b.ToString("x2"));
            string result = hex.ToString();
            return result.Length > length ? result.Substring(0, length) : result;
        }
    }

    public byte[] encrypt(byte[] plain, string key, string iv)
    {
        using (Aes aes = Create(key, iv))
        using (ICryptoTransform t = aes.CreateEncryptor())
            return t.TransformFinalBlock(plain, 0, plain.Length);
    }

    public byte[] decrypt(byte[] cipher, string key, string iv)
    {
        using (Aes aes = Create(key, iv))
        using (ICryptoTransform t = aes.CreateDecryptor())
            return t.TransformFinalBlock(cipher, 0, cipher.Length);
    }

    // Key and IV are the UTF-8 bytes of the strings, zero-padded or cut to 32 and 16 bytes.
    private static Aes Create(string key, string iv)
    {
        Aes aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        aes.KeySize = 256;
        aes.Key = Fit(key, 32);
        aes.IV = Fit(iv, 16);
        return aes;
    }

    private static byte[] Fit(string s, int size)
    {
        byte[] result = new byte[size];
        byte[] raw = Encoding.UTF8.GetBytes(s);
        Array.Copy(raw, result, Math.Min(raw.Length, size));
        return result;
    }
}
