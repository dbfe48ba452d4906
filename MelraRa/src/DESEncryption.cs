/*
 * Encrypts strings to Base64 text and decrypts them back, using DES with a key derived from a
 * password. Encrypt makes a random 8-byte IV and derives the key from the password with that IV as
 * salt over 1000 iterations. It emits the IV followed by the ciphertext. TryDecrypt reads the IV
 * back from the first 8 bytes, re-derives the same key and decrypts the rest. Any failure is
 * logged and reported as false.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Utils;

public class DESEncryption : IEncryption
{
    private const int Iterations = 1000;
    //see https://github.com/mono/mono/blob/master/mcs/class/corlib/System/DES.cs
    public string Encrypt(string plainText, string password)
    {
        if (plainText == null)
        {
            throw new ArgumentNullException("plainText");
        }
        if (String.IsNullOrEmpty(password))
        {
            throw new ArgumentNullException("password");
        }
        
        
        var des = new DESCryptoServiceProvider();
        des.GenerateIV();
        
        // The IV doubles as the salt, so the same password yields a different key for every call.
        var derive = new Rfc2898DeriveBytes(password, des.IV, Iterations);
        byte[] key = derive.GetBytes(des.Key.Length);

        using (var encryptor = new MemoryStream())
        {
            using var encryptorStream =
                new CryptoStream(encryptor, des.CreateEncryptor(key, des.IV), CryptoStreamMode.Write);

            // The IV goes into the raw memory stream before any cipher bytes are written, so it
            // ends up as the first 8 bytes of the output that TryDecrypt reads.
            encryptor.Write(des.IV, 0, des.IV.Length);
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            encryptorStream.Write(plainBytes, 0, plainBytes.Length);
            // Flushes the final padded block. Even an empty plaintext gives 8 IV bytes plus 8
            // padding bytes, which is 16 bytes or 24 Base64 characters.
            encryptorStream.FlushFinalBlock();

            return Convert.ToBase64String(encryptor.ToArray());
        }
    }
    
    public bool TryDecrypt(string cipherText, string password, out string plainText)
    {
        if (String.IsNullOrEmpty(cipherText) || String.IsNullOrEmpty(password))
        {
            plainText = String.Empty;
            return false;
        }

        try
        {
            byte[] all = Convert.FromBase64String(cipherText);
            // Fewer than 8 bytes cannot even hold the IV.
            if (all.Length < 8)
            {
                plainText = String.Empty;
                return false;
            }

            byte[] iv = new byte[8];
            Buffer.BlockCopy(all, 0, iv, 0, 8);
                
            byte[] key;
            using (var derive = new Rfc2898DeriveBytes(password, iv, Iterations))
            {
                // 8 bytes matches the DES key length that Encrypt derives.
                key = derive.GetBytes(8);
            }

            using var des = new DESCryptoServiceProvider();
            using (var decryptor = des.CreateDecryptor(key, iv))
            {
                var cs = decryptor.TransformFinalBlock(all, 8, all.Length - 8);
                plainText = Encoding.UTF8.GetString(cs);
                return true;
            }
        }
        catch (Exception e)
        {
            DebugEx.LogException(e);
            plainText = String.Empty;
            return false;
        }
    }
}
