/*
 * Formats an exception as its type and message followed by one tab-indented file(line,column)
 * entry per stack frame that has source info, and forwards debug and error text to the Unity
 * console.
 */
using System;

public static class Log
{
    public static string ToString(Exception e)
    {
        string str = e.GetType() + ": " + e.Message;
        System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(e, true);

        // An exception that was never thrown has no frames, so the current call stack is used
        // instead, minus its two innermost frames.
        if (stackTrace.FrameCount == 0)
        {
            stackTrace = new System.Diagnostics.StackTrace(2, true);
        }

        bool wasMyClassMethod = false;
        // Frames without a file name are skipped until one with a file is seen; after that, the
        // first frame without a file ends the listing.
        foreach (var frame in stackTrace.GetFrames())
        {
            if (frame.GetFileName() == null && wasMyClassMethod) // Filter frames from other namespaces like Unity, .NET and so on.
            {
                break;
            }
            if (frame.GetFileName() != null)
            {
                wasMyClassMethod = true;
                str += "\n" + ToString(frame);
            }
        }

        return str;
    }
    static string ToString(System.Diagnostics.StackFrame frame)
    {
        return "\t" + frame.GetFileName() + "(" + frame.GetFileLineNumber() + "," + frame.GetFileColumnNumber() + ")";
    }

    public static void Debug(string message)
    {
        UnityEngine.Debug.Log(message);
    }

    public static void Error(string message)
    {
        UnityEngine.Debug.LogError(message);
    }

    public static void Error(Exception e)
    {
        UnityEngine.Debug.LogError("\nSelroVan: ERROR: " + Log.ToString(e));
    }
}
