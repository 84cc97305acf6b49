using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// reversible encryption of a text with a key (AES, key and IV derived from the key text)
/// </summary>
public class _Encrypt
{
    protected byte[] key;
    protected byte[] iv;

    public _Encrypt(string key)
    {
        // SHA-256 gives a 32-byte key, so AES-256; MD5 gives the 16 bytes an AES IV needs. Both
        // depend only on the key text.
        this.key = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(key));
        this.iv = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(key));
    }

    public string StrTxtToEncrypted(string text)
    {
        using (Aes aes = Aes.Create())
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            // Output is Base64 of the padded AES blocks; StrEncryptedToTxt only reverses it with
            // the same key text.
            return Convert.ToBase64String(aes.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length));
        }
    }

    public string StrEncryptedToTxt(string encrypted)
    {
        using (Aes aes = Aes.Create())
        {
            byte[] cipher = Convert.FromBase64String(encrypted);
            return Encoding.UTF8.GetString(aes.CreateDecryptor(key, iv).TransformFinalBlock(cipher, 0, cipher.Length));
        }
    }
}
