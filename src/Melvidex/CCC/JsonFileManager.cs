/*
 * Stores any object as an encrypted JSON file under the data folder. SaveEncrypted serializes with
 * public fields included and encrypts with AES-CBC, while LoadEncrypted splits the IV back off and
 * decrypts, both under one fixed key.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace Melvidex.CCC
{
    // Keeps objects as JSON files under Application.persistentDataPath, AES-encrypted with a random IV before the data.
    public static class JsonFileManager
    {
        public enum EncryptionType { Aes }

        /// <summary>
        /// SHA-256 gives 32 bytes, so this is AES-256, and every file shares this key.
        /// </summary>
        private static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes(nameof(JsonFileManager)));
        /// <summary>
        /// GeneralSettings keeps language in a public field, which System.Text.Json would otherwise
        /// skip.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static void SaveEncrypted<T>(T data, string fileName, EncryptionType encryptionType)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            var encrypted = aes.EncryptCbc(JsonSerializer.SerializeToUtf8Bytes(data, options), aes.IV);
            File.WriteAllBytes(GetPath(fileName), [.. aes.IV, .. encrypted]);
        }

        public static T LoadEncrypted<T>(string fileName, EncryptionType encryptionType)
        {
            var bytes = File.ReadAllBytes(GetPath(fileName));
            using var aes = Aes.Create();
            aes.Key = key;
            // 16 bytes is the AES IV length; a shorter or undecryptable file throws, and
            // GeneralSettings.Init turns that into the default language.
            return JsonSerializer.Deserialize<T>(aes.DecryptCbc(bytes[16..], bytes[..16]), options);
        }

        private static string GetPath(string fileName)
        {
            return Path.Combine(Application.persistentDataPath, fileName + ".json");
        }
    }
}
