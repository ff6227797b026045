using UnityEngine;

/// <summary>
/// Bridge to the native app around the game. In test mode each call answers at once with its
/// callback sent to the test object; otherwise the call is only logged.
/// </summary>
public static class NativeHandler
{
    private static GameObject testObject;

    public static void EnableTestMode(GameObject callbackObject)
    {
        testObject = callbackObject;
    }

    public static void OnGameEnter()
    {
        Call("OnGameEnter", "OnGameEnterCallback");
    }

    public static void OnGameBreak()
    {
        Call("OnGameBreak", "OnGameBreakCallback");
    }

    public static void OnGameExit()
    {
        Call("OnGameExit", "OnGameExitCallback");
    }

    public static void ToURL(string url)
    {
        Application.OpenURL(url);
    }

    private static void Call(string method, string callback)
    {
        // The test object is gone once its scene is unloaded, which ends test mode.
        if (testObject == null)
        {
            Logger.i("native call: " + method);
            return;
        }
        testObject.SendMessage(callback);
    }
}
