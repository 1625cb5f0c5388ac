/*
 * Asks the Android view that currently has focus to perform haptic feedback, as a short key-style
 * tap or a long press, and skips the call when nothing has focus.
 */
using UnityEngine;

public class DraranorHaptic
{
    public static void Short() {
        android.app.Activity activity = android.app.Activity.current;
        // getCurrentFocus returns null when no view in the window has focus, so the check below
        // guards the call.
        AndroidJavaObject view = activity.jo.Call<AndroidJavaObject>("getCurrentFocus");
        if (view != null)
            view.Call<bool>("performHapticFeedback", 1); //VIRTUAL_KEY
    }
    
    public static void Long() {
        android.app.Activity activity = android.app.Activity.current;
        AndroidJavaObject view = activity.jo.Call<AndroidJavaObject>("getCurrentFocus");
        if (view != null)
            view.Call<bool>("performHapticFeedback", 0); //LONG_PRESS
    }
}
