// Stand-ins for two native services of the Android plugin: the share sheet (AndroidSocialGate)
// and the native confirm dialog (AndroidDialog). Each logs the request and answers on the next
// frame: the share sheet as dismissed, the dialog with its Answer (yes).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

public static class AndroidSocialGate
{
    /// <summary>Raised when the share sheet closes: (shared, package).</summary>
    public static event Action<bool, string> OnShareIntentCallback;

    public static void StartShareIntent(string caption, string message, Texture2D texture, string packageNamePattern = "")
    {
        Debug.Log("[share] " + caption + ": " + message + (texture != null ? " (image)" : ""));
        NextFrame.Then(() => { if (OnShareIntentCallback != null) OnShareIntentCallback(false, ""); });
    }
}

public enum AndroidDialogResult { YES, NO, CLOSED }

public class AndroidDialog
{
    public static AndroidDialogResult Answer = AndroidDialogResult.YES;
    public event Action<AndroidDialogResult> ActionComplete;

    public static AndroidDialog Create(string title, string message)
    {
        AndroidDialog d = new AndroidDialog();
        Debug.Log("[dialog] " + title + ": " + message + " -> " + Answer);
        NextFrame.Then(() => { if (d.ActionComplete != null) d.ActionComplete(Answer); });
        return d;
    }
}

/// <summary>Runs actions once, before the next frame's Update.</summary>
static class NextFrame
{
    static readonly List<Action> queue = new List<Action>();

    static NextFrame()
    {
        Runtime.BeforeUpdate += () =>
        {
            Action[] due = queue.ToArray();
            queue.Clear();
            foreach (Action a in due) a();
        };
        Runtime.Resetting += queue.Clear;
    }

    public static void Then(Action a) { queue.Add(a); }
}
