using UnityEngine;

/// <summary>
/// Static helper; LOG_ENABLED is read on each call, so it can be switched at runtime.
/// </summary>
public class Log
{
    //Set this variable to TRUE, FALSE if you want to supress all console messages
    public static bool LOG_ENABLED = true;


    //This methods just outputs the standar console message, it will be disabled if LOG_ENABLED is set to FALSE
    public static void l(string print)
    {
        if(LOG_ENABLED)
            Debug.Log(print);
    }

}
