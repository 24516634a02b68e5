/*
 * Wraps a video capture device together with a desired preset resolution and a Firefly bitmap.
 * Name and DeviceID are forwarded to the instance's own VideoCaptureDevice, which Start passes to
 * the base capture code.
 */
using System;
using System.Drawing.Imaging;

using C_talvino_media;
using Firefly_Bridge;

namespace Firefly_X
{
    /// <summary>
    /// Plain holder pairing a display name with a width and height.
    /// </summary>
    public class PresetResolution
    {
        public int ResX;
        public int ResY;
        public string Name = "";

        public PresetResolution(String _name, int _rx, int _ry)
        {
            Name = _name;
            ResX = _rx;
            ResY = _ry;
        }

    }

    public class VideoInputSource : VideoIN
    {
        public int References;
        public bool IsDisconnected;
        private PresetResolution _desiredResolution;
        public Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        public VideoCaptureDevice Device = new VideoCaptureDevice();

        /// <summary>
        /// Copies only the name and camera id from the argument into this instance's own Device
        /// object.
        /// </summary>
        public VideoInputSource(VideoCaptureDevice _device)
        {
            Name = _device.Name;
            DeviceID = _device.CamId;
        }

        public PresetResolution DesiredResolution
        {
            get { return _desiredResolution; }
            set
            {
                // Stored before the resolution change is tried, so the getter returns the
                // requested preset even if SetResolution throws.
                _desiredResolution = value;
                
                    // SetResolution runs only when the preset differs from the current capture
                    // size.
                    if (this.ResX != _desiredResolution.ResX || this.ResY != _desiredResolution.ResY)
                    {
                        try
                        {
                            SetResolution(_desiredResolution.ResX, _desiredResolution.ResY);
                        }
                        catch (Exception)
                        {
                        }
                    }

            }
        }


        public void Start(int ResX, int ResY)
        {
            // An active capture is left untouched, so a call with a new resolution has no effect
            // until capture stops.
            if (IsVideoCapturing) { return; }

            StartCamera(Device, ResX, ResY);
        }
       
        public String Name
        {
            get { return Device.Name; }
            set { Device.Name = value; }
        }

        public Int32 DeviceID
        {
            get { return Device.CamId; }
            set { Device.CamId = value; }
        }
    }
}
