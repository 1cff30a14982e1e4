/*
 * Saves a numbered PNG each frame while capture is on, toggled by space or set at start. Game time
 * is locked to frameRate, so frames are evenly spaced whatever the real speed. Output goes to a
 * fresh folder beside the data path, created on first capture, and a positive captureTime ends
 * capture after that many seconds of frames, optionally quitting.
 */
using UnityEngine;

public class ScreenshotMovie : MonoBehaviour
{
    public bool captureOnStart;
    public bool quitOnFinish;
    public string folder = "ScreenshotMovieOutput";
    public int frameRate = 30;
    public int sizeMultiplier = 2;
    public float captureTime = -1f; // number of seconds to capture for. < 0f = no limit

    bool toggled;
    string realFolder = string.Empty;
    bool hasSetup = false;
    int numFramesToCapture = -1;
    int cnt; // number of screenshots taken

    void Start()
    {
        if (captureTime > 0f) {
            // 10s at 30fps gives 300 frames.
            numFramesToCapture = (int)(captureTime * frameRate);
        }
        if (captureOnStart) {
            toggled = true;
            cnt = 0;
        }
    }

    void Setup()
    {
        hasSetup = true;
        Time.captureFramerate = frameRate;
        realFolder = folder;
        int n = 1;
        // Appends 1, 2, … until an unused name is found, so earlier runs stay untouched.
        while (System.IO.Directory.Exists(realFolder))
        {
            realFolder = folder + n;
            n++;
        }
        System.IO.Directory.CreateDirectory(realFolder);
    }

    void Update()
    {
        if (Input.GetKeyDown("space"))
        {
            toggled = !toggled;
            cnt = 0;
            // Game time keeps to the capture rate only while capturing.
            Time.captureFramerate = toggled ? frameRate : 0;
        }

        // cnt resets on every space toggle, so the limit applies per capture run.
        if (numFramesToCapture > 0 && cnt >= numFramesToCapture) {
            toggled = false;
            Time.captureFramerate = 0;
            if (quitOnFinish) {
                Application.Quit();
                return;
            }
        }

        if (!toggled)
            return;

        if (!hasSetup)
            Setup();

        // Named by Time.frameCount, so file numbers keep rising across toggles instead of
        // restarting.
        var name = string.Format("{0}/shot {1:D04}.png", Application.dataPath + "/../" + realFolder, Time.frameCount);
        cnt++;
        Util.Print(cnt);
        Application.CaptureScreenshot(name, sizeMultiplier);
    }
}
