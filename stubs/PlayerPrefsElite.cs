// Stand-in for the PlayerPrefsElite save-protection package: SetInt stores the value in PlayerPrefs under its
// key together with a check value of key and value; VerifyInt is true only when both are there and agree.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class PlayerPrefsElite
{
    const string CheckSuffix = ":check";

    static string Check(string key, int value)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key + "=" + value)));
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.SetString(key + CheckSuffix, Check(key, value));
    }

    public static bool VerifyInt(string key)
    {
        int value = PlayerPrefs.GetInt(key, int.MinValue);
        return value != int.MinValue && PlayerPrefs.GetString(key + CheckSuffix, "") == Check(key, value);
    }
}
