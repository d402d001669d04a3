/*
 * Computes a file's MD5 as a 32-character lowercase hex string, returning an empty string with a
 * logged error when the file does not exist.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace FENNOREX.Network
{
    static class MD5Helper
    {
        public static string GetFileMD5(string filePath)
        {
            string md5 = string.Empty;
            if (!File.Exists(filePath))
            {
                Debug.LogError("[MD5Helper]Failed to get md5 for nonexistent file:" + filePath);
                return md5;
            }

            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var hashMd5 = MD5.Create();
                // BitConverter yields dash-separated uppercase pairs such as "A1-B2", so the
                // dashes are removed and the text lowercased to match expected MD5 strings.
                md5 = BitConverter.ToString(hashMd5.ComputeHash(stream)).Replace("-", "").ToLower();
                hashMd5.Clear();
            }

            return md5;
        }
    }
}
