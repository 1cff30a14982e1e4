/*
 * Grabs the rendered screen into a texture and shares it through an Android share intent with a
 * short caption. TakeScreenshot must finish before Share. Share then waits until OnCancelled or
 * StopSharing clears isSharing, and only then destroys the texture. Start makes this object the
 * event receiver of GameState's diffusion component.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;

public class ScreenshotTool : LittleMissBehaviour
{
    const string filename = "prune_screenshot.png";
    const string filenameJpg = "prune_screenshot.jpg";

    bool isSharing;

    static readonly string[] tweets = new string[] {
        "Zen and the art of permaculture.",
        "Just me and the trees.",
        "A tree of one's own.",
        "It's full of stars.",
        "Cultivate what matters.",
    };

    private void Start()
    {
        GameState.Instance.diffusion.eventReceiver = this.gameObject;
    }

    Texture2D screenshotTex;

    public IEnumerator TakeScreenshot()
    {
        // Pixels can only be read once the frame has finished rendering.
        yield return new WaitForEndOfFrame();
        screenshotTex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        screenshotTex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenshotTex.Apply();
        yield break;
    }

    string fullPath, fullPathJpg;
    public IEnumerator Share()
    {
        isSharing = true;
        // Seeding with the frame count ties the caption choice to the frame the share starts on.
        UnityEngine.Random.seed = Time.frameCount;
        string tweet;
        // Non-English systems get a single localized line instead of a random English caption.
        if (Application.systemLanguage != SystemLanguage.English) {
            tweet = StringManager.GetString("cultivateWhatMatters") +
                " #prunegame";
        } else {
            tweet = tweets[UnityEngine.Random.Range(0, tweets.Length)] +
                " #prunegame";
        }
        AndroidSocialGate.StartShareIntent( "Share", tweet, screenshotTex, string.Empty );
        while (isSharing) {
            yield return null;
        }
        // One more frame passes before the texture is destroyed.
        yield return null;
        if (screenshotTex != null)
            Destroy(screenshotTex);
    }

    void OnCancelled()
    {
        isSharing = false;
    }

    public void StopSharing()
    {
        isSharing = false;
    }
}
