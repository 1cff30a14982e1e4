// Stand-ins for two native services of the Android plugin: the share sheet (AndroidSocialGate)
// and the native confirm dialog (AndroidDialog). Each records the request and answers on the next
// frame: the share sheet as dismissed, the dialog with the answer the host sets (yes by default).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

public static class AndroidSocialGate
{
    /// <summary>Every share asked for: caption, message, image.</summary>
    public static readonly List<string> Shares = new List<string>();
    /// <summary>Raised when the share sheet closes: (shared, package).</summary>
    public static event Action<bool, string> OnShareIntentCallback;

    public static void StartShareIntent(string caption, string message, Texture2D texture, string packageNamePattern = "")
    {
        Shares.Add(caption + " | " + message + (texture != null ? " | image" : ""));
        Debug.Log("[share] " + caption + ": " + message);
        NextFrame.Then(() => { if (OnShareIntentCallback != null) OnShareIntentCallback(false, ""); });
    }
}

public enum AndroidDialogResult { YES, NO, CLOSED }

public class AndroidDialog
{
    public static AndroidDialogResult Answer = AndroidDialogResult.YES;
    public static readonly List<string> Shown = new List<string>();
    public event Action<AndroidDialogResult> ActionComplete;

    public static AndroidDialog Create(string title, string message)
    {
        AndroidDialog d = new AndroidDialog();
        Shown.Add(title + ": " + message);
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
