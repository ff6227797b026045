/*
 * Passes each message given to i straight to Debug.Log.
 */
using UnityEngine;

public class Logger
{
    public static void i(string message)
    {
        Debug.Log(message);
    }
}
