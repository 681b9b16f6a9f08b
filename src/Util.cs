using UnityEngine;
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

//========================================
// Helpers: save files, hierarchy search, time and number formats
//========================================
public static class Util
{
    // Key of the save file cipher. Files are AES encrypted with SHA-256(KEY), a fresh IV in front,
    // and stored as Base64 text.
    private static string KEY = "zombie.defence.save.5f3a9c";
    private static byte[] _keyBytes = null;
    // UTF-8 without a byte order mark, so the stored text is plain Base64
    private static UTF8Encoding _encoding = new UTF8Encoding(false);

    //--------------------------------
    // Save files
    //--------------------------------
    private static string GetPath(string name)
    {
        return Path.Combine(Application.persistentDataPath, name);
    }

    private static void WriteFile(string text, string name)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(GetPath(name), text, _encoding);
    }

    // Plain text in, encrypted file out.
    public static void WriteStringToFile(string text, string name)
    {
        WriteFile(Encrypt(text), name);
    }

    // The plain text of an encrypted file, or null when there is no file.
    public static string ReadStringFromFile(string name)
    {
        string data = ReadEncryFromFile(name);
        if (data == null)
        {
            return null;
        }

        return Decrypt(data);
    }

    // The stored (encrypted) text as it is, e.g. for the cloud; null when there is no file.
    public static string ReadEncryFromFile(string name)
    {
        string path = GetPath(name);
        if (!File.Exists(path))
        {
            return null;
        }

        return File.ReadAllText(path, _encoding);
    }

    // Stores already encrypted text as it is, e.g. from the cloud.
    public static void WriteEncryToFile(string text, string name)
    {
        WriteFile(text, name);
    }

    //--------------------------------
    // Cipher
    //--------------------------------
    private static byte[] GetKey()
    {
        if (_keyBytes == null)
        {
            _keyBytes = SHA256.HashData(Encoding.UTF8.GetBytes(KEY));
        }
        return _keyBytes;
    }

    private static string Encrypt(string text)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = GetKey();
            aes.GenerateIV();

            byte[] plain = Encoding.UTF8.GetBytes(text);
            byte[] cipher = aes.EncryptCbc(plain, aes.IV);

            byte[] data = new byte[aes.IV.Length + cipher.Length];
            Buffer.BlockCopy(aes.IV, 0, data, 0, aes.IV.Length);
            Buffer.BlockCopy(cipher, 0, data, aes.IV.Length, cipher.Length);
            return Convert.ToBase64String(data);
        }
    }

    private static string Decrypt(string text)
    {
        byte[] data = Convert.FromBase64String(text);

        using (Aes aes = Aes.Create())
        {
            aes.Key = GetKey();

            int ivLength = aes.BlockSize / 8;
            byte[] iv = new byte[ivLength];
            byte[] cipher = new byte[data.Length - ivLength];
            Buffer.BlockCopy(data, 0, iv, 0, ivLength);
            Buffer.BlockCopy(data, ivLength, cipher, 0, cipher.Length);

            return Encoding.UTF8.GetString(aes.DecryptCbc(cipher, iv));
        }
    }

    //--------------------------------
    // First descendant named name, at any depth (depth first, in hierarchy order), or null
    //--------------------------------
    public static Transform FindDepthChild(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; ++i)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }

            Transform found = FindDepthChild(child, name);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    //--------------------------------
    // Local time in whole seconds (the unit of UserManager.UseSkill)
    //--------------------------------
    public static long GetSystemTime()
    {
        return DateTime.Now.Ticks / 10000000;
    }

    //--------------------------------
    // 75 -> "01:15"
    //--------------------------------
    public static string TimeToStringMS(long seconds)
    {
        return string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
    }

    //--------------------------------
    // 3725.4 -> "01:02:05"
    //--------------------------------
    public static string SecTimeToStringHMS(float seconds)
    {
        long sec = (long)seconds;

        return string.Format("{0:00}:{1:00}:{2:00}", sec / 3600, (sec % 3600) / 60, sec % 60);
    }

    //--------------------------------
    // 12345 -> "12,345"
    //--------------------------------
    public static string IntToCommaString(long number)
    {
        return number.ToString("#,0", CultureInfo.InvariantCulture);
    }
}
