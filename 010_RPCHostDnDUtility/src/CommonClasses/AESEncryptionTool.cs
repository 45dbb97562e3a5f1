/*
 * Encrypts and decrypts byte arrays with CryptLib, using one fixed IV string and a key made by
 * passing one constant string through CryptLib.getHashSha256 with length 32.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using Microsoft.Win32;


namespace RPCHostDnDUtility.CommonClasses
{
    /// <summary>
    /// AES encryption of transferred data.
    /// </summary>
    public class AESEncryptionTool
    {
        public byte[] EncryptData(byte[] plainBytes)
        {
            CryptLib _crypt = new CryptLib();
            string IV = "<IV_PLACEHOLDER>";
            string key = CryptLib.getHashSha256("<SECRET_KEY>", 32);//32 bytes = 256 bits
            return _crypt.encrypt(plainBytes, key, IV);
        }

        /// <summary>
        /// Must use the same IV and key as EncryptData, or data encrypted there will not decrypt
        /// here.
        /// </summary>
        public byte[] DecryptData(byte[] encryptedData)
        {
            string IV = "<IV_PLACEHOLDER>";
            string key = CryptLib.getHashSha256("<SECRET_KEY>", 32);//32 bytes = 256 bits
            CryptLib _crypt = new CryptLib();
            return _crypt.decrypt(encryptedData, key, IV);
        }
    }
}
