/*
 * Thin static wrappers over PlayerPrefs; money is one saved integer that AddMoney reads, adds to
 * and writes back.
 */
using UnityEngine;

/// <summary>
/// Reads and writes the saved values; booleans are kept as 1 or 0.
/// </summary>
public class PrefsHelper
{
    public static string PREFS_MONEY = "prefs_money";

    public static int GetInt(string key)
    {
        return PlayerPrefs.GetInt(key);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public static bool GetBool(string key, bool defaultValue)
    {
        // Only a stored 1 reads as true; a missing key yields the given default.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    public static int GetMoney()
    {
        return PlayerPrefs.GetInt(PREFS_MONEY);
    }

    public static void AddMoney(int amount)
    {
        PlayerPrefs.SetInt(PREFS_MONEY, GetMoney() + amount);
    }
}
