using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Handles encryption and decryption of authentication tokens for local storage.
/// Uses AES encryption with a key derived from the device's unique identifier.
/// </summary>
public static class AuthCrypto
{
    private const string Salt = "PxJrProfAuthSalt_v1";

    /// <summary>
    /// Derives a 256-bit key from the device's unique identifier using SHA256.
    /// </summary>
    private static byte[] GetKey()
    {
        // The key is bound to this device, so tokens encrypted here cannot be decrypted on another
        // device or after the identifier changes.
        var deviceId = SystemInfo.deviceUniqueIdentifier + "|" + Salt;
        using var sha256 = SHA256.Create();
        return sha256.ComputeHash(Encoding.UTF8.GetBytes(deviceId));
    }

    /// <summary>
    /// Encrypts plain text using AES-256-CBC.
    /// Returns base64-encoded string containing IV + ciphertext.
    /// </summary>
    public static string Encrypt(string plainText)
    {
        // Empty input maps to an empty string rather than an encrypted empty payload.
        if (string.IsNullOrEmpty(plainText))
            return string.Empty;

        try
        {
            using var aes = Aes.Create();
            aes.Key = GetKey();
            // A fresh IV per call means the same token encrypts differently each time; it is
            // stored in front of the ciphertext.
            aes.GenerateIV();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using var encryptor = aes.CreateEncryptor();
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            var cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

            // Prepend IV to ciphertext: [IV (16 bytes)] + [ciphertext]
            var combined = new byte[aes.IV.Length + cipherBytes.Length];
            Buffer.BlockCopy(aes.IV, 0, combined, 0, aes.IV.Length);
            Buffer.BlockCopy(cipherBytes, 0, combined, aes.IV.Length, cipherBytes.Length);

            return Convert.ToBase64String(combined);
        }
        catch (Exception e)
        {
            // Failures return an empty string, so callers cannot tell an error from empty input.
            Debug.LogWarning("Encrypt error: " + e.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Decrypts a base64-encoded AES ciphertext.
    /// Expects format: [IV (16 bytes)] + [ciphertext].
    /// </summary>
    public static string Decrypt(string encrypted)
    {
        if (string.IsNullOrEmpty(encrypted))
            return string.Empty;

        try
        {
            var combined = Convert.FromBase64String(encrypted);

            using var aes = Aes.Create();
            aes.Key = GetKey();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            // The IV length is the block size in bytes, 128 bits giving 16.
            var ivSize = aes.BlockSize / 8;
            // Data no longer than the IV holds no ciphertext and is treated as empty.
            if (combined.Length <= ivSize)
                return string.Empty;

            var iv = new byte[ivSize];
            var cipherBytes = new byte[combined.Length - ivSize];
            Buffer.BlockCopy(combined, 0, iv, 0, ivSize);
            Buffer.BlockCopy(combined, ivSize, cipherBytes, 0, cipherBytes.Length);

            aes.IV = iv;
            using var decryptor = aes.CreateDecryptor();
            var plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
            return Encoding.UTF8.GetString(plainBytes);
        }
        catch (Exception e)
        {
            // A wrong key, corrupt base64 or bad padding all end up here and yield an empty
            // string.
            Debug.LogWarning("Decrypt error: " + e.Message);
            return string.Empty;
        }
    }
}
