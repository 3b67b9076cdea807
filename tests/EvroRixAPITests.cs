/*
 * Tests the EvroRix wrapper singleton against settings files written to temp files. Each test
 * writes lines such as a camera size, objects and timed events, connects with them, and checks
 * what the tracking, on-screen display, image and frame calls return. xUnit builds a new instance
 * for each test and calls Dispose afterwards. Dispose closes the handle and deletes the files, so
 * every test starts with the wrapper disconnected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DalneVel;
using Xunit;

// The wrapper is a singleton, so every job's test stays in this one class and none runs in parallel.
public class EvroRixAPITests : IDisposable
{
    /// <summary>
    /// All tests share this one instance, so state left behind by a test is cleared only when
    /// Dispose closes the handle.
    /// </summary>
    static readonly EvroRixAPI Api = EvroRixAPI.Instance;
    /// <summary>
    /// Paths returned by Write, deleted in Dispose.
    /// </summary>
    readonly List<string> files = new List<string>();

    /// <summary>
    /// Sets the camera resolution to 40 x 30, the size GrabsAnUprightCameraFrame reads back.
    /// </summary>
    const string Camera = "camera 40 30";
    /// <summary>
    /// Going by the asserts, the fields are X, Y, Z, Angle, LongAxis, ShortAxis, Quality and a hex
    /// RGB colour, followed by optical flow values 1.5, -0.5 and 10 that are reported once flow is
    /// enabled.
    /// </summary>
    const string Orange = "object 0.1 0.1 0.5 10 8 4 0.9 FF8000 1.5 -0.5 10  # near the top-left";
    const string Blue = "object 0.9 0.9 0.7 20 5 3 0.8 0080FF  # near the bottom-right";

    string Write(params string[] lines)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, lines);
        files.Add(path);
        return path;
    }

    void Connect(params string[] lines)
    {
        Assert.Equal(EvroRixErrorCodes.EVRORIX_OK, Api.ConnectToEvroRix(Write(lines)));
    }

    public void Dispose()
    {
        Api.CloseHandle(true);
        files.ForEach(File.Delete);
    }

    [Fact]
    public void ConnectsAsksStateAndDisconnects()
    {
        // A missing file gives EVRORIX_ERROR, and a file without a camera line gives
        // EVRORIX_NO_CAMERA_DATA_FOUND; both leave the wrapper inactive.
        Assert.Equal(EvroRixErrorCodes.EVRORIX_ERROR, Api.ConnectToEvroRix(Path.Combine(Path.GetTempPath(), "no-such.settings")));
        Assert.False(Api.IsCamSpaceActive);
        Assert.Equal(EvroRixErrorCodes.EVRORIX_NO_CAMERA_DATA_FOUND, Api.ConnectToEvroRix(Write(Orange)));
        Assert.False(Api.IsCamSpaceActive);

        Connect(Camera, Orange);
        Assert.True(Api.IsCamSpaceActive);
        Assert.True(Api.IsActive());
        // The frame number is 0 right after connecting and rises by one with each GetCameraFrame.
        Assert.Equal(0u, Api.GetFrameNumber());
        Api.Image.GetCameraFrame().Dispose();
        Assert.Equal(1u, Api.GetFrameNumber());
        Api.CloseHandle(true);
        Assert.False(Api.IsCamSpaceActive);
    }

    [Fact]
    public void RefusesCallsWhileNotConnected()
    {
        Connect(Camera, Orange);
        Api.CloseHandle(true);
        var calls = new Action[]
        {
            () => Api.IsActive(),
            () => Api.GetFrameNumber(),
            () => { var n = Api.Tracking.ObjectList.Count; },
            () => { var o = Api.Tracking.ObjectList[0]; },
            () => Api.Tracking.SetNumberOfObjects(1),
            () => Api.OSD.SetOpacity(50),
            () => Api.Image.GetCameraFrame(),
        };
        // Assert.Throws<Exception> matches only the exact Exception type, so each call must throw
        // a plain Exception whose message contains the text.
        foreach (Action call in calls)
            Assert.Contains("is not initialized", Assert.Throws<Exception>(call).Message);
    }

    [Fact]
    public void RaisesTheEnginesEvents()
    {
        var seen = new List<string>();
        EvroRixEventHandler handler = (sender, e) =>
            seen.Add(Api.GetFrameNumber() + " " + e.EventType + " " + e.EventNumber + " " + e.EventParameter);
        Api.EvroRixEvent += handler;
        try
        {
            // An event line's fields are the frame, the type (0 Button, 1 Shake), the number and
            // the parameter, so one event fires on each of the first two grabs.
            Connect(Camera, "event 1 0 3 1", "event 2 1 7 0.5");
            Api.Image.GetCameraFrame().Dispose();
            Assert.Equal(new[] { "1 Button 3 1" }, seen);
            Api.Image.GetCameraFrame().Dispose();
            Assert.Equal(new[] { "1 Button 3 1", "2 Shake 7 0.5" }, seen);
        }
        finally
        {
            // Removed in finally so the shared singleton does not keep calling into a finished
            // test.
            Api.EvroRixEvent -= handler;
        }
    }

    [Fact]
    public void ReadsTrackedObjects()
    {
        Connect(Camera, Orange, Blue);
        Assert.Equal(2, Api.Tracking.ObjectList.Count);
        TrackedObject orange = Api.Tracking.ObjectList[0], blue = Api.Tracking.ObjectList[1];
        Assert.Equal(new object[] { 0.1f, 0.1f, 0.5f, 10f, 8f, 4f, 0.9f, true, true },
                     new object[] { orange.X, orange.Y, orange.Z, orange.Angle, orange.LongAxis, orange.ShortAxis, orange.Quality, orange.Active, orange.Visible });
        Assert.Equal(new[] { 0.9f, 0.9f, 0.7f }, new[] { blue.X, blue.Y, blue.Z });
        Assert.Equal(Color.FromArgb(255, 0xFF, 0x80, 0x00), orange.OverlayColor);
        Assert.Equal(Color.FromArgb(255, 0x00, 0x80, 0xFF), blue.OverlayColor);
        Assert.Throws<Exception>(() => Api.Tracking.ObjectList[2]);
#pragma warning disable 618
        Assert.Equal(2, Api.Tracking.GetNumberOfObjects());
        bool active, visible;
        float x, y, z, angle, longAxis, shortAxis, quality;
        uint color;
        Assert.True(Api.Tracking.GetControllerPointer(1, out active, out visible, out x, out y, out z, out angle, out longAxis, out shortAxis, out quality, out color));
        // This call returns the colour as a plain RGB uint with no alpha byte, while OverlayColor
        // gives alpha 255.
        Assert.Equal(0x0080FFu, color);
        Assert.False(Api.Tracking.GetControllerPointer(2, out active, out visible, out x, out y, out z, out angle, out longAxis, out shortAxis, out quality, out color));
#pragma warning restore 618
    }

    [Fact]
    public void ChangesTrackingSettings()
    {
        Connect(Camera, Orange, Blue);
        // Growing from two objects to three adds a third object that is not active.
        Api.Tracking.SetNumberOfObjects(3);
        Assert.Equal(3, Api.Tracking.ObjectList.Count);
        Assert.False(Api.Tracking.ObjectList[2].Active);

        // With long axes of 8 and 5, a minimum of 6 hides only blue, while 9 hides both, and then
        // IsActive reports false.
        Assert.True(Api.Tracking.SetMinObjectSize(6));
        Assert.True(Api.Tracking.ObjectList[0].Visible);
        Assert.False(Api.Tracking.ObjectList[1].Visible);
        Assert.True(Api.IsActive());
        Assert.True(Api.Tracking.SetMinObjectSize(9));
        Assert.False(Api.IsActive());
        Assert.False(Api.Tracking.SetMinObjectSize(-1));

        Assert.Equal(Color.FromArgb(255, 0x00, 0x80, 0xFF), Api.Tracking.GetControllerColor(1));
        // Index 3 is past the three objects, indices 0 to 2.
        Assert.Throws<Exception>(() => Api.Tracking.GetControllerColor(3));
        Api.Tracking.EnableTrackingSound(true);
    }

    [Fact]
    public void GivesOpticalFlowOnlyWhileEnabled()
    {
        Connect(Camera, Orange);
        float px, py, rotation;
        // Flow is off after connecting; once enabled, orange reports its trailing values 1.5, -0.5
        // and 10.
        Assert.False(Api.Tracking.GetControllerOpticalFlow(0, out px, out py, out rotation));
        Assert.True(Api.Tracking.EnableOpticalFlow(true));
        Assert.True(Api.Tracking.GetControllerOpticalFlow(0, out px, out py, out rotation));
        Assert.Equal(new[] { 1.5f, -0.5f, 10f }, new[] { px, py, rotation });
    }

    [Fact]
    public void SetsLockingAreaAndZAxisMeterForTrackedControllers()
    {
        Connect(Camera, Orange);
        // The first loaded buffer gets image id 0. Both setters accept controller 0 and refuse 1,
        // since only one object is connected.
        Assert.Equal(0, Api.Image.LoadImageBuffer(new uint[4], 2, 2));
        Assert.True(Api.Tracking.SetLockingArea(0, 0.5f, 0.5f, 0, 1));
        Assert.False(Api.Tracking.SetLockingArea(1, 0.5f, 0.5f, 0, 1));
        Assert.True(Api.Tracking.SetZAxisMeter(0, true, 1, false, true, 0.1f, 0.1f, 0.2f));
        Assert.False(Api.Tracking.SetZAxisMeter(1, true, 1, false, true, 0.1f, 0.1f, 0.2f));
    }

    [Fact]
    public void SetsTheOnScreenDisplay()
    {
        Connect(Camera, Orange);
        Assert.True(Api.OSD.SetOpacity(50));
        // An opacity of 50 is accepted and 101 refused; the position likewise refuses x = 1.5.
        Assert.False(Api.OSD.SetOpacity(101));
        Assert.True(Api.OSD.SetPosition(0.5f, 0.5f));
        Assert.False(Api.OSD.SetPosition(1.5f, 0.5f));
        Api.OSD.SetShowState(true, false);
        Api.OSD.SetDisplayParameters(true, true);
        Api.OSD.SetAlwaysOnTop(true);
        Api.OSD.SetSize(EvroRixWindowSizes.Small);
    }

    [Fact]
    public void LoadsImagesAndOverlays()
    {
        Connect(Camera, Orange);
        // Ids go to successful loads in order: the file gets 0, the missing file returns -1
        // without using an id, and the buffer gets 1.
        Assert.Equal(0, Api.Image.LoadImageFile(Write("an image")));
        Assert.Equal(-1, Api.Image.LoadImageFile(Path.Combine(Path.GetTempPath(), "no-such.png")));
        Assert.Equal(1, Api.Image.LoadImageBuffer(new uint[6], 3, 2));
        Assert.True(Api.Image.SetOverlayImage(1));
        Assert.False(Api.Image.SetOverlayImage(2));
        Assert.True(Api.Image.SetControllerImage(0, 1, 1, true, false));
        Assert.False(Api.Image.SetControllerImage(0, 2, 1, true, false));
        // The buffer is sized to the 40 x 30 camera.
        Api.Image.SetOverlayBuffer(new uint[40 * 30]);
        Assert.True(Api.Image.ClearAllImages());
        // After ClearAllImages no image ids remain, and numbering starts again at 0.
        Assert.False(Api.Image.SetOverlayImage(0));
        Assert.Equal(0, Api.Image.LoadImageBuffer(new uint[6], 3, 2));
    }

    [Fact]
    public void GrabsAnUprightCameraFrame()
    {
        Connect(Camera, Orange, Blue);
        uint width, height;
        Api.Image.GetCameraResolution(out width, out height);
        Assert.Equal(new[] { 40u, 30u }, new[] { width, height });
        using (Bitmap frame = Api.Image.GetCameraFrame())
        {
            Assert.Equal(new Size(40, 30), frame.Size);
            // Orange at 0.1, 0.1 maps to pixel (4, 3), since 0.1 × 40 = 4 and 0.1 × 30 = 3. Blue
            // at 0.9 maps to (36, 27).
            Assert.Equal(Color.FromArgb(255, 0xFF, 0x80, 0x00).ToArgb(), frame.GetPixel(4, 3).ToArgb());
            Assert.Equal(Color.FromArgb(255, 0x00, 0x80, 0xFF).ToArgb(), frame.GetPixel(36, 27).ToArgb());
            // Pixel (4, 26) is where orange would land if rows were flipped (29 − 3 = 26), so
            // black there shows the frame is upright.
            Assert.Equal(Color.Black.ToArgb(), frame.GetPixel(4, 26).ToArgb());
        }
    }
}
