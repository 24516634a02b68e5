// Stand-in for the Kinect SDK 1.x (assembly Microsoft.Kinect): one sensor, present when the
// settings FIREFLY_KINECT_COLOR and FIREFLY_KINECT_DEPTH name pictures. While started, it delivers
// a 640x480 colour frame (B, G, R, unused) from the colour picture and a 320x240 depth frame from
// the depth picture (grey level g: depth g * 16 mm, 0 meaning no reading) about 30 times a second.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading;

namespace Microsoft.Kinect
{
  public enum KinectStatus { Undefined, Disconnected, Connected, Initializing, Error, NotPowered, NotReady, DeviceNotGenuine, DeviceNotSupported, InsufficientBandwidth }
  public enum ColorImageFormat { Undefined, RgbResolution640x480Fps30 }
  public enum DepthImageFormat { Undefined, Resolution640x480Fps30, Resolution320x240Fps30, Resolution80x60Fps30 }

  public enum JointType
  {
    HipCenter, Spine, ShoulderCenter, Head, ShoulderLeft, ElbowLeft, WristLeft, HandLeft, ShoulderRight, ElbowRight,
    WristRight, HandRight, HipLeft, KneeLeft, AnkleLeft, FootLeft, HipRight, KneeRight, AnkleRight, FootRight
  }

  public struct SkeletonPoint
  {
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
  }

  public class StatusChangedEventArgs : EventArgs
  {
    public KinectSensor Sensor { get; internal set; }
    public KinectStatus Status { get; internal set; }
  }

  public class KinectSensorCollection : ReadOnlyCollection<KinectSensor>
  {
    internal KinectSensorCollection(KinectSensor[] sensors) : base(sensors) { }
  }

  public class ColorImageStream
  {
    public bool IsEnabled { get; private set; }
    /// <summary>
    /// The format argument is ignored, so colour frames are always 640x480 here, unlike the SDK,
    /// where the chosen format sets the frame size.
    /// </summary>
    public void Enable(ColorImageFormat format) { IsEnabled = true; }
  }

  public class DepthImageStream
  {
    public bool IsEnabled { get; private set; }
    /// <summary>
    /// The format argument is ignored, so depth frames are always 320x240 here, while the SDK
    /// delivers the resolution that was asked for.
    /// </summary>
    public void Enable(DepthImageFormat format) { IsEnabled = true; }
    public int TooFarDepth { get { return 4095; } }
    public int UnknownDepth { get { return -1; } }
  }

  public sealed class ColorImageFrame : IDisposable
  {
    private readonly byte[] m_data;
    internal ColorImageFrame(byte[] data) { m_data = data; }
    public int Width { get { return 640; } }
    public int Height { get { return 480; } }
    public int BytesPerPixel { get { return 4; } }
    public void CopyPixelDataTo(byte[] pixelData) { Array.Copy(m_data, pixelData, m_data.Length); }
    public void Dispose() { }
  }

  public sealed class DepthImageFrame : IDisposable
  {
    public const int PlayerIndexBitmask = 7;
    public const int PlayerIndexBitmaskWidth = 3;
    private readonly short[] m_data;
    internal DepthImageFrame(short[] data) { m_data = data; }
    public int Width { get { return 320; } }
    public int Height { get { return 240; } }
    public int BytesPerPixel { get { return 2; } }
    public int PixelDataLength { get { return m_data.Length; } }
    public void CopyPixelDataTo(short[] pixelData) { Array.Copy(m_data, pixelData, m_data.Length); }
    public void Dispose() { }
  }

  public class ColorImageFrameReadyEventArgs : EventArgs
  {
    private readonly byte[] m_data;
    internal ColorImageFrameReadyEventArgs(byte[] data) { m_data = data; }
    public ColorImageFrame OpenColorImageFrame() { return new ColorImageFrame(m_data); }
  }

  public class DepthImageFrameReadyEventArgs : EventArgs
  {
    private readonly short[] m_data;
    internal DepthImageFrameReadyEventArgs(short[] data) { m_data = data; }
    public DepthImageFrame OpenDepthImageFrame() { return new DepthImageFrame(m_data); }
  }

  public sealed class KinectSensor
  {
    private static KinectSensorCollection s_sensors;
    private readonly byte[] m_color = new byte[640 * 480 * 4];
    private readonly short[] m_depth = new short[320 * 240];
    private Timer m_timer;

    private KinectSensor(string colorPath, string depthPath)
    {
      using (Bitmap color = new Bitmap(Image.FromFile(colorPath), 640, 480))
        for (int y = 0; y < 480; y++)
          for (int x = 0; x < 640; x++)
          {
            Color c = color.GetPixel(x, y);
            int i = (y * 640 + x) * 4;
            m_color[i] = c.B;
            m_color[i + 1] = c.G;
            m_color[i + 2] = c.R;
          }
      using (Bitmap depth = new Bitmap(Image.FromFile(depthPath), 320, 240))
        for (int y = 0; y < 240; y++)
          for (int x = 0; x < 320; x++)
            m_depth[y * 320 + x] = (short)(depth.GetPixel(x, y).R * 16 << DepthImageFrame.PlayerIndexBitmaskWidth);
      ColorStream = new ColorImageStream();
      DepthStream = new DepthImageStream();
    }

    public static KinectSensorCollection KinectSensors
    {
      get
      {
        if (s_sensors == null)
        {
          string color = Environment.GetEnvironmentVariable("FIREFLY_KINECT_COLOR");
          string depth = Environment.GetEnvironmentVariable("FIREFLY_KINECT_DEPTH");
          s_sensors = new KinectSensorCollection(string.IsNullOrEmpty(color) || string.IsNullOrEmpty(depth)
            ? new KinectSensor[0] : new[] { new KinectSensor(color, depth) });
        }
        return s_sensors;
      }
    }

    /// <summary>
    /// Always reports Connected in this stub; the SDK reports the sensor's actual state.
    /// </summary>
    public KinectStatus Status { get { return KinectStatus.Connected; } }
    public ColorImageStream ColorStream { get; private set; }
    public DepthImageStream DepthStream { get; private set; }

    public event EventHandler<ColorImageFrameReadyEventArgs> ColorFrameReady;
    public event EventHandler<DepthImageFrameReadyEventArgs> DepthFrameReady;

    public void Start()
    {
      if (m_timer != null) return;
      // Armed only once assigned: a first delivery that found no timer would never re-arm it.
      m_timer = new Timer(Deliver, null, Timeout.Infinite, Timeout.Infinite);
      m_timer.Change(0, Timeout.Infinite);
    }

    public void Stop()
    {
      if (m_timer != null) m_timer.Dispose();
      m_timer = null;
    }

    private void Deliver(object state)
    {
      EventHandler<ColorImageFrameReadyEventArgs> color = ColorFrameReady;
      // Every delivery hands out the same arrays built from the pictures, so each frame has the
      // same content, unlike the SDK's frames from the live device.
      if (color != null && ColorStream.IsEnabled) color(this, new ColorImageFrameReadyEventArgs(m_color));
      EventHandler<DepthImageFrameReadyEventArgs> depth = DepthFrameReady;
      if (depth != null && DepthStream.IsEnabled) depth(this, new DepthImageFrameReadyEventArgs(m_depth));
      Timer timer = m_timer;
      try { if (timer != null) timer.Change(33, Timeout.Infinite); } catch (ObjectDisposedException) { }
    }

    /// <summary>The point in metres seen by a 320x240 depth pixel: x right, y up, z away.</summary>
    public SkeletonPoint MapDepthToSkeletonPoint(DepthImageFormat depthImageFormat, int depthX, int depthY, short depthPixelValue)
    {
      int mm = depthPixelValue >> DepthImageFrame.PlayerIndexBitmaskWidth;
      if (mm <= 0) return new SkeletonPoint();
      float z = mm / 1000f;
      return new SkeletonPoint { X = (depthX - 160) * z / 285.63f, Y = (120 - depthY) * z / 285.63f, Z = z };
    }
  }
}
