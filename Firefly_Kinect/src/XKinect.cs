using System.Linq;
using Microsoft.Kinect;

namespace Firefly_Kinect
{
    /// <summary>
    /// The Kinect sensor that the stream components share. The first AddRef starts its colour
    /// stream at 640x480 and its depth stream at 320x240; the last RemoveRef stops it.
    /// </summary>
    public static class XKinect
    {
        private static int s_refs;

        /// <summary>
        /// The first connected sensor, or null when there is none.
        /// </summary>
        public static KinectSensor Sensor
        {
            get { return KinectSensor.KinectSensors.FirstOrDefault(s => s.Status == KinectStatus.Connected); }
        }

        public static KinectStatus Status
        {
            get { return Sensor == null ? KinectStatus.Disconnected : Sensor.Status; }
        }

        public static void AddRef()
        {
            KinectSensor sensor = Sensor;
            if (sensor == null) return;
            if (s_refs++ == 0)
            {
                sensor.ColorStream.Enable(ColorImageFormat.RgbResolution640x480Fps30);
                sensor.DepthStream.Enable(DepthImageFormat.Resolution320x240Fps30);
                sensor.Start();
            }
        }

        /// <summary>
        /// Stops the sensor when the last user lets go; extra calls leave the count at 0.
        /// </summary>
        public static void RemoveRef()
        {
            if (s_refs == 0) return;
            if (--s_refs == 0 && Sensor != null) Sensor.Stop();
        }
    }
}
