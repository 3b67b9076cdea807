/*
 * Wraps a native camera tracking library, loaded through DllImport as EvroRixAPI, behind a lazily
 * created singleton. ConnectToEvroRix opens a native handle from a file and, on success, registers
 * CTEvent as the native callback; CTEvent turns raw event numbers into EvroRixEventArgs and raises
 * EvroRixEvent. The OSD, Image and Tracking objects group the remaining native calls. Their
 * methods reach the handle through the static singleton field, throw when no handle is open, and
 * otherwise pass arguments and results through. Connecting must come first, and after CloseHandle
 * the guarded calls throw again until the next successful connect.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Drawing;

namespace DalneVel
{
    /// <summary>
    /// CTEvent maps a native event number to a member by its position in Enum.GetValues, which is
    /// sorted by value, so these values must stay contiguous from 0 for position and value to
    /// agree.
    /// </summary>
    public enum EvroRixEventTypes
    {
        Button = 0,
        Shake = 1,
        Slider = 2
    }
    
    /// <summary>
    /// ConnectToEvroRix casts the native UInt32 result straight to this type, so an unlisted number
    /// comes through as an unnamed enum value; only EVRORIX_OK counts as success.
    /// </summary>
    public enum EvroRixErrorCodes
    {
        EVRORIX_OK = 0,
        EVRORIX_ERROR = 1,
        EVRORIX_CANNOT_START_SERVER = 2,
        EVRORIX_INCOMPATIBLE_VERSION = 3,
        EVRORIX_BUSY_WITH_OTHER_APPLICATION = 4,
        EVRORIX_NO_CAMERA_DATA_FOUND = 5,
    }
    
    /// <summary>
    /// SetSize passes the numeric value to the native side, so these numbers, starting at 1, are
    /// what the library receives.
    /// </summary>
    public enum EvroRixWindowSizes
    {
        Double = 1,
        Large = 2,
        Medium = 3,
        Small = 4,
    }
    
    /// <summary>
    /// Snapshot of one tracked object, filled by the TrackedObjectList indexer; the members are
    /// fields rather than properties so the indexer can pass them directly as out arguments.
    /// </summary>
    public class TrackedObject
    {
        public float X;
        public float Y;
        public float Z;
        public float Angle;
        public float LongAxis;
        public float ShortAxis;
        public float Quality;
        public bool  Active;
        public bool  Visible;
        /// <summary>
        /// Transparent only until the indexer replaces it with the opaque color read from the
        /// native side.
        /// </summary>
        public Color OverlayColor = System.Drawing.Color.Transparent;
    }
    
    /// <summary>
    /// Event data built by CTEvent from the three values of a native callback.
    /// </summary>
    public class EvroRixEventArgs : EventArgs
    {
        public EvroRixEventArgs(EvroRixEventTypes eventType, int eventNumber, float eventParameter)
        {
            this.EventType = eventType;
            this.EventNumber = eventNumber;
            this.EventParameter = eventParameter;
        }

        public EvroRixEventTypes EventType;
        /// <summary>
        /// The constructor always overwrites this initializer.
        /// </summary>
        public int EventNumber = -1;
        public float EventParameter;
    }

    /// <summary>
    /// Handler type for EvroRixEvent; CTEvent passes the EvroRixAPI singleton as sender.
    /// </summary>
    public delegate void EvroRixEventHandler(Object sender, EvroRixEventArgs e);

    // Singleton Wrapper of EvroRixAPI
    // Usage: 
    //      In your program, first call 
    //          EvroRixAPI.Instance.ConnectToEvroRix(fileName),  
    //      then you can call any APIs you need.
    public class EvroRixAPI
    {
        /// <summary>
        /// Holds no state of its own: each Count or indexer read queries the native side again
        /// through the singleton's handle.
        /// </summary>
        public class TrackedObjectList
        {
            /// <summary>
            /// The index goes to the native side unchecked, and each read returns a new
            /// TrackedObject, so later frames never change an object already returned.
            /// </summary>
            public TrackedObject this[int index]
            {
                get
                {
                    TrackedObject trackedObject = new TrackedObject();

                    // The same guard opens each wrapper method in these nested classes, so none of
                    // them calls native code while the handle is zero.
                    if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                        throw new System.Exception(errMessage);

                    UInt32 color;
                    // The native call reports success as 1; any other result throws the same
                    // exception as an inactive handle, even when the handle is open.
                    if (EvroRixAPI.CTGetControllerPointer
                        (EvroRixAPI.m_instance.m_handle,
                         index,
                         out trackedObject.Active,
                         out trackedObject.Visible,
                         out trackedObject.X,
                         out trackedObject.Y,
                         out trackedObject.Z,
                         out trackedObject.Angle,
                         out trackedObject.LongAxis,
                         out trackedObject.ShortAxis,
                         out trackedObject.Quality,
                         out color) != 1)
                        throw new System.Exception(errMessage);
                    // Forces the alpha byte to 255 so the color is opaque. For example, a native
                    // 0x00FF8000 becomes 0xFFFF8000, which FromArgb reads as A=255, R=255, G=128,
                    // B=0 even though the int cast makes it negative.
                    color |= 0xFF000000;
                    trackedObject.OverlayColor = System.Drawing.Color.FromArgb((int)color);
                    return trackedObject;
                }
            }

            public int Count
            {
                get
                {
                    if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                        throw new System.Exception(errMessage);

                    // The native count is a Byte widened to int, so it lies between 0 and 255.
                    return EvroRixAPI.CTGetNumberOfObjects(EvroRixAPI.m_instance.m_handle);
                }
            }
        }

        public class OsdClass : EvroRixSubClass
        {
            public OsdClass(EvroRixAPI instance) : base(instance) { }

            public bool SetOpacity(int percent)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                // The percentage is passed through without clamping; the bool is the native
                // success flag.
                return CTOSDSetOpacity(EvroRixAPI.m_instance.m_handle, percent);
            }

            public void SetShowState(bool show, bool fullScreen)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                EvroRixAPI.CTSetShowState(EvroRixAPI.m_instance.m_handle, show, fullScreen);
            }

            public void SetDisplayParameters(bool ShowPosBlob, bool ShowPosMarked)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                EvroRixAPI.CTDisplaySetOSDParams(EvroRixAPI.m_instance.m_handle, ShowPosBlob, ShowPosMarked);
            }

            public bool SetPosition(float x, float y)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                return EvroRixAPI.CTOSDSetPosition(EvroRixAPI.m_instance.m_handle, x, y);
            }
            
            public void SetAlwaysOnTop(bool alwaysOnTop)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                EvroRixAPI.CTOSDSetAlwaysOnTop(EvroRixAPI.m_instance.m_handle, alwaysOnTop);
            }
            
            public void SetSize(EvroRixWindowSizes size)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                // Sends the enum's numeric value, 1 to 4 for the named sizes.
                EvroRixAPI.CTOSDSetSize(EvroRixAPI.m_instance.m_handle, (int)size);
            }
        }

        public class ImageClass : EvroRixSubClass
        {
            public ImageClass(EvroRixAPI instance) : base(instance) { }

            public int LoadImageFile(string fileName)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                return EvroRixAPI.CTImageLoadImageFile(EvroRixAPI.m_instance.m_handle, fileName);
            }

            public int LoadImageBuffer(UInt32[] buffer, int Width, int Height)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                // The array is marshalled as a pointer to its pixels, and Width and Height travel
                // separately; nothing here ties them to buffer.Length.
                return EvroRixAPI.CTImageLoadImageBuffer(EvroRixAPI.m_instance.m_handle, buffer, Width, Height);
            }

            public bool SetOverlayImage(int Index)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                return EvroRixAPI.CTImageSetOverlayImage(EvroRixAPI.m_instance.m_handle, Index);
            }

            public void SetOverlayBuffer(UInt32[] buffer)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                EvroRixAPI.CTImageSetOverlayBuffer(EvroRixAPI.m_instance.m_handle, buffer);
            }

            public bool SetControllerImage(int ControllerNumber, int ImageIndex, float Scale, bool ScaleToController, bool Rotate)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                return EvroRixAPI.CTImageSetControllerImage(EvroRixAPI.m_instance.m_handle, ControllerNumber, ImageIndex, Scale, ScaleToController, Rotate);
            }

            public bool ClearAllImages()
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                return EvroRixAPI.CTImageClearAllImages(EvroRixAPI.m_instance.m_handle);
            }
            
            public void GetCameraResolution(out uint width, out uint height)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                EvroRixAPI.CTGetCameraResolution(EvroRixAPI.m_instance.m_handle, out width, out height);
            }

            /// <summary>
            /// Builds a Bitmap over the pixel buffer the native side returns, using the reported
            /// width and height.
            /// </summary>
            public Bitmap GetCameraFrame()
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                int width, height;
                uint tempWidth, tempHeight;
                IntPtr bits = EvroRixAPI.CTGetCameraFrame(EvroRixAPI.m_instance.m_handle, out tempWidth, out tempHeight);
                // Convert.ToInt32 throws OverflowException if the native side reports a size above
                // int.MaxValue.
                width = System.Convert.ToInt32(tempWidth);
                height = System.Convert.ToInt32(tempHeight);
                // Rounds the row size up to a multiple of 4 bytes. At 32 bits per pixel that is
                // always width*4; for width 640, (20480+31) & ~31 = 20480 bits, and 20480 >> 3 =
                // 2560 bytes.
                int stride = ((width * 32 + 31) & ~31) >> 3;  // 32 bpp
                // The Bitmap is built over the native memory at bits, with the stride computed
                // above.
                Bitmap image = new Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format32bppRgb, bits);
                // Rotate180FlipX amounts to a vertical flip, the same as RotateNoneFlipY, so the
                // row order of the frame is reversed before it is returned.
                image.RotateFlip(RotateFlipType.Rotate180FlipX);
                return image;
            }
        }

        public class TrackingClass : EvroRixSubClass
        {
            public TrackingClass(EvroRixAPI instance) : base(instance) { }

            [Obsolete("You can use Tracking.ObjectList.Count instead.")]
            public int GetNumberOfObjects()
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                return EvroRixAPI.CTGetNumberOfObjects(EvroRixAPI.m_instance.m_handle);
            }

            [Obsolete("You can use Tracking.ObjectList[index] instead.")]
            public bool GetControllerPointer(int ControllerNumber, out bool Active, out bool Visible, out float X, out float Y, out float Z, out float Angle, out float LongAxis, out float ShortAxis, out float Quality, out uint AreaColor)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                // Unlike the indexer, this returns false on a failed read instead of throwing, and
                // hands back AreaColor with its alpha byte as the native side wrote it.
                return EvroRixAPI.CTGetControllerPointer(EvroRixAPI.m_instance.m_handle, ControllerNumber, out Active, out Visible, out X, out Y, out Z, out Angle, out LongAxis, out ShortAxis, out Quality, out AreaColor) == 1;
            }

            public bool GetControllerOpticalFlow(int ControllerNumber, out float px, out float py, out float rotation)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                // The native Byte result counts as success only when it equals 1.
                return EvroRixAPI.CTGetControllerOpticalFlow(EvroRixAPI.m_instance.m_handle, ControllerNumber, out px, out py, out rotation) == 1;
            }

            public bool EnableOpticalFlow(bool enable)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                return EvroRixAPI.CTEnableOpticalFlow(EvroRixAPI.m_instance.m_handle, enable) == 1;
            }
            
            public Color GetControllerColor(int ControllerNumber)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                UInt32 color;
                // A failed read throws, as in the object indexer.
                if (EvroRixAPI.CTGetControllerColor(EvroRixAPI.m_instance.m_handle, ControllerNumber, out color) != 1)
                    throw new System.Exception(errMessage);
                // Same alpha forcing as in the object indexer, so the returned Color is opaque.
                color |= 0xFF000000;
                return System.Drawing.Color.FromArgb((int)color);
            }

            public bool SetMinObjectSize(float size)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                return EvroRixAPI.CTSetMinObjectSize(EvroRixAPI.m_instance.m_handle, size);
            }
            
            public bool SetLockingArea(int controller_number, float x, float y, int image_index, float image_size)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                // All five values are passed through unchanged; the bool is the native success
                // flag.
                return EvroRixAPI.CTSetLockingArea(EvroRixAPI.m_instance.m_handle, controller_number, x ,y, image_index, image_size);
            }
            
            public bool SetZAxisMeter(int controller_number, bool visible, float span, bool rotates, bool scales, float x, float y, float size)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                return EvroRixAPI.CTSetZAxisMeter(EvroRixAPI.m_instance.m_handle, controller_number, visible, span,  rotates,  scales,  x,  y,  size);
            }
            
            public void EnableTrackingSound(bool enable)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);

                EvroRixAPI.CTEnableTrackingSound(EvroRixAPI.m_instance.m_handle, enable);
            }
            
            /// <summary>
            /// Created once per TrackingClass; it keeps no data itself, so sharing it is harmless.
            /// </summary>
            public TrackedObjectList ObjectList = new TrackedObjectList();

            public void SetNumberOfObjects(int number)
            {
                if (!EvroRixAPI.m_instance.IsCamSpaceActive)
                    throw new System.Exception(errMessage);
                    
                EvroRixAPI.CTSetNumberOfObjects(EvroRixAPI.m_instance.m_handle, number);
            }
        }
        
        /// <summary>
        /// Shared message for both a missing handle and a failed native read in the indexer and
        /// GetControllerColor.
        /// </summary>
        private const string errMessage = "CamSpace is not initialized! You must first call ConnectToEvroRix(filename) before using CamSpace.";
        
        /// <summary>
        /// The native signature of the event callback; its parameters map onto EvroRixEventArgs in
        /// CTEvent.
        /// </summary>
        private delegate int CTEventCallbackProcDelegate(IntPtr UserData, int EventType, int EventNumber, float EventParameter);

        // Kept as a field so the native side never calls a collected delegate.
        private CTEventCallbackProcDelegate m_eventCallback;

        /// <summary>
        /// Backing delegate for EvroRixEvent; CTEvent reads it on the thread the native side calls
        /// back on.
        /// </summary>
        private EvroRixEventHandler evroRixEventHandlers;
        public event EvroRixEventHandler EvroRixEvent
        {
            // Synchronized on an instance accessor locks on the EvroRixAPI object, so concurrent
            // adds and removes cannot lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                evroRixEventHandlers += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                evroRixEventHandlers -= value;
            }
        }
        
        /// <summary>
        /// Native callback registered by ConnectToEvroRix; UserData is always IntPtr.Zero there and
        /// goes unread here.
        /// </summary>
        private int CTEvent(IntPtr UserData, int EventType, int EventNumber, float EventParameter)
        {
            // GetValue indexes the sorted values array by position. With values 0, 1 and 2,
            // EventType 2 gives Slider, and a number outside 0..2 makes GetValue throw
            // IndexOutOfRangeException inside the callback.
            EvroRixEventTypes eventType = (EvroRixEventTypes)Enum.GetValues(typeof(EvroRixEventTypes)).GetValue(EventType);
            EvroRixEventArgs args = new EvroRixEventArgs(eventType, EventNumber, EventParameter);
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot leave a null to invoke.
            EvroRixEventHandler handlers = evroRixEventHandlers;
            if (handlers != null)
            {
                handlers(this, args);
            }
            // The native side always gets 0, whatever the handlers did.
            return 0;
        }
        
        /// <summary>
        /// Zero means no open connection; IsCamSpaceActive and every guard test only this value.
        /// </summary>
        private IntPtr m_handle = IntPtr.Zero;

        // The constructor is private to use the singleton pattern
        // and avoid multiple instances of this class.
        private EvroRixAPI()
        {
            // The handle is zero until ConnectToEvroRix succeeds, which keeps every call guarded
            // until then.
            m_handle = IntPtr.Zero;
            OSD = new OsdClass(this);
            Image = new ImageClass(this);
            Tracking = new TrackingClass(this);
        }

        /// <summary>
        /// Releases a still-open handle with shutdownServer false, so the native server is left
        /// running.
        /// </summary>
        ~EvroRixAPI()
        {
            if (m_handle != IntPtr.Zero)
                CloseHandle(false);
        }

        public bool IsCamSpaceActive
        {
            // Tests only the managed handle and does not ask the native side; IsActive does that.
            get { return m_handle != IntPtr.Zero; }
        }

        public void CloseHandle(bool shutdownServer)
        {
            // The handle is passed on even when it is already zero; afterwards every wrapper call
            // throws until ConnectToEvroRix succeeds again.
            CTCloseHandle(m_handle, shutdownServer);
            // Zeroing after the native call makes IsCamSpaceActive false, so later guarded calls
            // throw.
            m_handle = IntPtr.Zero;
        }
        
        public static EvroRixAPI Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                if (m_instance == null)
                {
                    // Locks on the type object, the same lock for every caller of Instance.
                    lock (typeof(EvroRixAPI))
                    {
                        if (m_instance == null)
                        {
                            // Construction only builds the OSD, Image and Tracking groups; no
                            // native handle exists until ConnectToEvroRix.
                            m_instance = new EvroRixAPI();
                        }
                    }
                }
                return m_instance;
            }
        }
                
        // called by main program
        public EvroRixErrorCodes ConnectToEvroRix(string FileName)
        {
            // The native call writes the handle even when it reports an error, and
            // IsCamSpaceActive looks only at whether the handle is nonzero, so it is reset here.
            EvroRixErrorCodes result = (EvroRixErrorCodes)CTOpenHandleAndLoad(FileName, out m_handle);
            // On failure no event callback is registered, so EvroRixEvent is never raised for that
            // connection.
            if (result != EvroRixErrorCodes.EVRORIX_OK)
            {
                m_handle = IntPtr.Zero;
                return result;
            }
            
            // A new delegate is stored on each successful connect, replacing the one kept for the
            // previous connection.
            m_eventCallback = new CTEventCallbackProcDelegate(CTEvent);
            // The userData pointer is zero, so CTEvent gets nothing through UserData.
            EvroRixAPI.CTSetEventCallbackFunction(m_handle, m_eventCallback, IntPtr.Zero);
            // Only EVRORIX_OK reaches this return.
            return result;
        }
        
        /// <summary>
        /// Throws when no handle is open; otherwise returns the native side's own answer, which can
        /// be false even while IsCamSpaceActive is true.
        /// </summary>
        public bool IsActive()
        {
            if (!IsCamSpaceActive)
                throw new System.Exception(errMessage);

            return CTIsActive(m_handle);
        }

        public UInt32 GetFrameNumber()
        {
            if (!IsCamSpaceActive)
                throw new System.Exception(errMessage);

            // The native frame counter is returned unchanged as an unsigned 32-bit value.
            return CTGetFrameNumber(m_handle);
        }

        /// <summary>
        /// These three groups are created once in the private constructor and exist before any
        /// connection.
        /// </summary>
        public OsdClass OSD;
        public ImageClass Image;
        public TrackingClass Tracking;
        
        /// <summary>
        /// CharSet.Unicode sends the file name as a UTF-16 string; the returned number is cast to
        /// EvroRixErrorCodes by ConnectToEvroRix.
        /// </summary>
        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern UInt32 CTOpenHandleAndLoad(String filename, out IntPtr handle);

        /// <summary>
        /// MarshalAs I1 reads the native bool as a single byte instead of the default four-byte
        /// Win32 BOOL; the same applies to each bool marked I1 in these imports.
        /// </summary>
        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CTIsActive(IntPtr Handle);
        
        /// <summary>
        /// Returned as a Byte, which limits the object count to 255.
        /// </summary>
        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Byte CTGetNumberOfObjects(IntPtr Handle);
        
        /// <summary>
        /// Returns 1 on success; the bool outs are single bytes and the color arrives as a raw
        /// UInt32 whose alpha the callers decide on.
        /// </summary>
        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Byte CTGetControllerPointer(IntPtr Handle, int ControllerNumber, [MarshalAs(UnmanagedType.I1)] out bool Active, [MarshalAs(UnmanagedType.I1)] out bool Visible, out float X, out float Y, out float Z, out float Angle, out float LongAxis, out float ShortAxis, out float Quality, out UInt32 AreaColor);
        
        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Byte CTGetControllerOpticalFlow(IntPtr Handle, int ControllerNumber, out float px, out float py, out float rotation);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CTLoadSettings(IntPtr Handle, string fileName);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void CTSetShowState(IntPtr Handle, [MarshalAs(UnmanagedType.I1)] bool show, [MarshalAs(UnmanagedType.I1)] bool fullScreen);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Byte CTEnableOpticalFlow(IntPtr Handle, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern UInt32 CTGetFrameNumber(IntPtr Handle);
        
        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void CTGetCameraResolution(IntPtr Handle, out UInt32 width, out UInt32 height);
        
        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Byte CTGetControllerColor(IntPtr Handle, int ControllerNumber, out UInt32 Color);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void CTDisplaySetOSDParams(IntPtr Handle, [MarshalAs(UnmanagedType.I1)] bool ShowPosBlob, [MarshalAs(UnmanagedType.I1)] bool ShowPosMarked);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void CTCloseHandle(IntPtr Handle, [MarshalAs(UnmanagedType.I1)] bool shutDownServer);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int CTImageLoadImageFile(IntPtr Handle, String fileName);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int CTImageLoadImageBuffer(IntPtr Handle, UInt32[] buffer, int Width, int Height);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CTImageSetOverlayImage(IntPtr handle, int Index);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void CTImageSetOverlayBuffer(IntPtr Handle, UInt32[] buffer);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CTImageSetControllerImage(IntPtr Handle, int ControllerNumber, int ImageIndex, float Scale, [MarshalAs(UnmanagedType.I1)] bool ScaleToController, [MarshalAs(UnmanagedType.I1)] bool Rotate);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CTImageClearAllImages(IntPtr Handle);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CTOSDSetOpacity(IntPtr Handle, int percent);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CTSetMinObjectSize(IntPtr Handle, float size);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CTSetLockingArea(IntPtr Handle, int controller_number, float x, float y, int image_index, float image_size);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CTSetZAxisMeter(IntPtr Handle, int controller_number, [MarshalAs(UnmanagedType.I1)] bool visible, float span, [MarshalAs(UnmanagedType.I1)] bool rotates, [MarshalAs(UnmanagedType.I1)] bool scales, float x, float y, float size);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CTOSDSetPosition(IntPtr Handle, float x, float y);
        
        /// <summary>
        /// The delegate is marshalled as a function pointer, which stays valid only while
        /// m_eventCallback holds the delegate.
        /// </summary>
        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern UInt32 CTSetEventCallbackFunction(IntPtr Handle, CTEventCallbackProcDelegate callback, IntPtr userData);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void CTEnableTrackingSound(IntPtr Handle, [MarshalAs(UnmanagedType.I1)] bool enable);

        /// <summary>
        /// Returns a pointer to the frame's pixels and writes its dimensions, which GetCameraFrame
        /// wraps in a Bitmap.
        /// </summary>
        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CTGetCameraFrame(IntPtr Handle, out UInt32 width, out UInt32 height);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CTOSDSetAlwaysOnTop(IntPtr Handle, [MarshalAs(UnmanagedType.I1)] bool alwaysontop);

        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CTOSDSetSize(IntPtr Handle, int size);
        
        [DllImport("EvroRixAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void CTSetNumberOfObjects(IntPtr Handle, int number);
        
        /// <summary>
        /// Volatile, so a thread that sees the instance non-null also sees it fully constructed;
        /// the nested classes read this field to get the handle.
        /// </summary>
        private static volatile EvroRixAPI m_instance;
    }
    
    /// <summary>
    /// Base of the OSD, Image and Tracking groups, holding the instance passed to its constructor;
    /// the groups' methods reach the handle through EvroRixAPI.m_instance instead.
    /// </summary>
    public abstract class EvroRixSubClass
    {
        private EvroRixAPI m_instance;

        public EvroRixSubClass(EvroRixAPI instance)
        {
            m_instance = instance;
        }
    }
}
