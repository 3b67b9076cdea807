/*
 * Connects to the tracking wrapper with the settings path from the first argument and prints each
 * tracked object and the camera resolution. It then saves one camera frame as a PNG to the second
 * argument's path, prints the frame number and closes the handle.
 */
using System;
using System.Drawing.Imaging;
using DalneVel;

// A caller of the library as its header comment says: connect first, then any call.
class Program
{
    static int Main(string[] args)
    {
        EvroRixAPI api = EvroRixAPI.Instance;
        // The handler is attached before connecting, so events the engine raises while frames are
        // grabbed below are printed too.
        api.EvroRixEvent += (sender, e) =>
            Console.WriteLine("event: {0} {1} {2}", e.EventType, e.EventNumber, e.EventParameter);

        EvroRixErrorCodes result = api.ConnectToEvroRix(args[0]);
        Console.WriteLine("connect: {0}", result);
        // A failed connect exits with code 1 before any other call, because the wrapper's members
        // throw while it is not connected.
        if (result != EvroRixErrorCodes.EVRORIX_OK)
            return 1;

        int count = api.Tracking.ObjectList.Count;
        Console.WriteLine("objects: {0}", count);
        for (int i = 0; i < count; i++)
        {
            TrackedObject o = api.Tracking.ObjectList[i];
            Console.WriteLine("object {0}: X {1} Y {2} Z {3} Visible {4} OverlayColor {5}", i, o.X, o.Y, o.Z, o.Visible, o.OverlayColor);
        }

        uint width, height;
        api.Image.GetCameraResolution(out width, out height);
        Console.WriteLine("camera: {0} x {1}", width, height);
        // The bitmap is disposed once it has been saved; each grab also advances the frame number
        // printed next.
        using (var frame = api.Image.GetCameraFrame())
            frame.Save(args[1], ImageFormat.Png);
        Console.WriteLine("frame number: {0}", api.GetFrameNumber());
        api.CloseHandle(true);
        return 0;
    }
}
