/*
 * Keeps one sensor open for as many callers as have called AddRef, and turns each arriving frame
 * into byte buffers and lookup tables that callers read from the public static fields. The public
 * buffers are allocated once at full size and FrameArrived overwrites them in place, so readers
 * always see the latest frame. This class only ever sets gotframe and HasDepthData to true, never
 * back to false. The depth and infrared scratch arrays are created on the first frame that needs
 * them.
 */
using System;
using Microsoft.Kinect;

namespace Firefly.Kinect.V2
{
    /// <summary>
    /// The Kinect sensor that the components share. The first AddRef opens it with a reader of
    /// colour, depth and infrared frames; each frame fills the buffers (4 bytes a pixel, B, G, R,
    /// A) and maps every depth pixel to a point in space and a pixel of the colour frame. The last
    /// RemoveRef closes it.
    /// </summary>
    public static class KinectManager
    {
        /// <summary>
        /// Number of callers holding the sensor. AddRef only counts when a sensor exists, so a call
        /// made with no sensor leaves nothing for RemoveRef to release.
        /// </summary>
        private static int s_refs;
        private static MultiSourceFrameReader s_reader;
        /// <summary>
        /// The raw 16-bit depth and infrared readings of the latest frame, one per depth pixel.
        /// </summary>
        private static ushort[] s_depth;
        private static ushort[] s_infrared;
        private static ColorSpacePoint[] s_colorPoints;

        public const int CWidth = 1920, CHeight = 1080;
        public const int DWidth = 512, DHeight = 424;

        public static bool gotframe;
        public static bool HasDepthData;
        /// <summary>
        /// BGRA bytes of the latest colour frame, 4 per pixel, row by row.
        /// </summary>
        public static byte[] KColors = new byte[CWidth * CHeight * 4];
        public static byte[] DepthImgBuffer = new byte[DWidth * DHeight * 4];
        public static byte[] IRImgBuffer = new byte[DWidth * DHeight * 4];
        public static CameraSpacePoint[] CameraPoints = new CameraSpacePoint[DWidth * DHeight];
        public static PointF[] ViewTable = new PointF[DWidth * DHeight];
        /// <summary>
        /// For each depth pixel, the index of its colour pixel counted in pixels. Multiply it by 4
        /// to get the byte offset into KColors.
        /// </summary>
        public static int[] ColorIndex = new int[DWidth * DHeight];

        public static KinectSensor Sensor
        {
            get { return KinectSensor.GetDefault(); }
        }

        public static void AddRef()
        {
            KinectSensor sensor = Sensor;
            if (sensor == null) return;
            // Only the first holder opens the sensor and the reader; later calls just add to the
            // count.
            if (s_refs++ > 0) return;
            sensor.Open();
            // Replaces the placeholder array with the mapper's per-pixel table for the opened
            // sensor.
            ViewTable = sensor.CoordinateMapper.GetDepthFrameToCameraSpaceTable();
            s_reader = sensor.OpenMultiSourceFrameReader(FrameSourceTypes.Color | FrameSourceTypes.Depth | FrameSourceTypes.Infrared);
            s_reader.MultiSourceFrameArrived += FrameArrived;
        }

        /// <summary>
        /// Closes the sensor when the last user lets go; extra calls leave the count at 0.
        /// </summary>
        public static void RemoveRef()
        {
            // Decrements the count and closes only when it reaches 0; with no holders it returns
            // without touching the reader.
            if (s_refs == 0 || --s_refs > 0) return;
            s_reader.Dispose();
            s_reader = null;
            if (Sensor != null) Sensor.Close();
        }

        private static void Grey(byte[] buffer, int i, int value)
        {
            // Clamps before the byte cast so out-of-range values saturate instead of wrapping: 300
            // gives 255 and -20 gives 0.
            byte v = (byte)Math.Max(0, Math.Min(255, value));
            buffer[i * 4] = buffer[i * 4 + 1] = buffer[i * 4 + 2] = v;
            buffer[i * 4 + 3] = 255;
        }

        private static void FrameArrived(object sender, MultiSourceFrameArrivedEventArgs e)
        {
            MultiSourceFrame frame = e.FrameReference.AcquireFrame();
            // A frame that can no longer be acquired is skipped, and gotframe stays as it was.
            if (frame == null) return;
            using (ColorFrame color = frame.ColorFrameReference.AcquireFrame())
            {
                if (color != null) color.CopyConvertedFrameDataToArray(KColors, ColorImageFormat.Bgra);
            }
            using (DepthFrame depth = frame.DepthFrameReference.AcquireFrame())
            {
                if (depth != null)
                {
                    if (s_depth == null) s_depth = new ushort[DWidth * DHeight];
                    depth.CopyFrameDataToArray(s_depth);
                    // Near is bright, far is dark, over the sensor's reliable range.
                    int min = depth.DepthMinReliableDistance, max = depth.DepthMaxReliableDistance;
                    for (int i = 0; i < s_depth.Length; i++)
                        Grey(DepthImgBuffer, i, s_depth[i] == 0 ? 0 : 255 - (s_depth[i] - min) * 255 / (max - min));
                    Sensor.CoordinateMapper.MapDepthFrameToCameraSpace(s_depth, CameraPoints);
                    if (s_colorPoints == null) s_colorPoints = new ColorSpacePoint[DWidth * DHeight];
                    Sensor.CoordinateMapper.MapDepthFrameToColorSpace(s_depth, s_colorPoints);
                    for (int i = 0; i < s_colorPoints.Length; i++)
                    {
                        // Math.Round rounds halves to even. Example: (959.6, 540.2) becomes (960,
                        // 540), giving index 540*1920 + 960 = 1037760. The clamping puts points
                        // mapped outside the colour frame on its edge.
                        int x = (int)Math.Round(s_colorPoints[i].X), y = (int)Math.Round(s_colorPoints[i].Y);
                        ColorIndex[i] = Math.Max(0, Math.Min(CHeight - 1, y)) * CWidth + Math.Max(0, Math.Min(CWidth - 1, x));
                    }
                    HasDepthData = true;
                }
            }
            using (InfraredFrame infrared = frame.InfraredFrameReference.AcquireFrame())
            {
                if (infrared != null)
                {
                    if (s_infrared == null) s_infrared = new ushort[DWidth * DHeight];
                    infrared.CopyFrameDataToArray(s_infrared);
                    // Keeps the high byte of each 16-bit intensity, so 0..65535 becomes 0..255.
                    for (int i = 0; i < s_infrared.Length; i++) Grey(IRImgBuffer, i, s_infrared[i] >> 8);
                }
            }
            // Set for any acquired frame, even when none of its three parts was present.
            gotframe = true;
        }
    }
}
