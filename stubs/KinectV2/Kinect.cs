// Stand-in for the Kinect SDK 2.0 (namespace Microsoft.Kinect, assembly Microsoft.Kinect.V2): one
// sensor, present when the settings FIREFLY_KINECT_COLOR and FIREFLY_KINECT_DEPTH name pictures.
// While a reader is open it delivers, about 30 times a second, a 1920x1080 colour frame from the
// colour picture, a 512x424 depth frame from the depth picture (grey level g: g * 16 mm, 0 meaning
// no reading) and a 512x424 infrared frame from the colour picture's brightness. Its coordinate
// mapper uses a pinhole depth camera (focal length 365, centre 256, 212) that sees what the colour
// camera sees.
using System;
using System.Drawing;
using System.Threading;

namespace Microsoft.Kinect
{
  [Flags]
  public enum FrameSourceTypes { None = 0, Color = 1, Infrared = 2, Depth = 8 }
  public enum ColorImageFormat { None, Rgba, Yuv, Bgra, Bayer, Yuy2 }
  public enum TrackingState { NotTracked, Inferred, Tracked }

  public struct CameraSpacePoint { public float X, Y, Z; }
  public struct ColorSpacePoint { public float X, Y; }
  public struct PointF { public float X, Y; }

  public sealed class ColorFrame : IDisposable
  {
    private readonly byte[] m_bgra;
    internal ColorFrame(byte[] bgra) { m_bgra = bgra; }
    /// <summary>
    /// The colorFormat argument is ignored: the data is always copied as B, G, R, 255, unlike the
    /// SDK, which converts it to the format asked for.
    /// </summary>
    public void CopyConvertedFrameDataToArray(byte[] frameData, ColorImageFormat colorFormat) { Array.Copy(m_bgra, frameData, m_bgra.Length); }
    public void Dispose() { }
  }

  public sealed class DepthFrame : IDisposable
  {
    private readonly ushort[] m_data;
    internal DepthFrame(ushort[] data) { m_data = data; }
    public ushort DepthMinReliableDistance { get { return 500; } }
    public ushort DepthMaxReliableDistance { get { return 4500; } }
    public void CopyFrameDataToArray(ushort[] frameData) { Array.Copy(m_data, frameData, m_data.Length); }
    public void Dispose() { }
  }

  public sealed class InfraredFrame : IDisposable
  {
    private readonly ushort[] m_data;
    internal InfraredFrame(ushort[] data) { m_data = data; }
    public void CopyFrameDataToArray(ushort[] frameData) { Array.Copy(m_data, frameData, m_data.Length); }
    public void Dispose() { }
  }

  public sealed class ColorFrameReference
  {
    private readonly KinectSensor m_sensor;
    internal ColorFrameReference(KinectSensor sensor) { m_sensor = sensor; }
    public ColorFrame AcquireFrame() { return new ColorFrame(m_sensor.m_color); }
  }

  public sealed class DepthFrameReference
  {
    private readonly KinectSensor m_sensor;
    internal DepthFrameReference(KinectSensor sensor) { m_sensor = sensor; }
    public DepthFrame AcquireFrame() { return new DepthFrame(m_sensor.m_depth); }
  }

  public sealed class InfraredFrameReference
  {
    private readonly KinectSensor m_sensor;
    internal InfraredFrameReference(KinectSensor sensor) { m_sensor = sensor; }
    public InfraredFrame AcquireFrame() { return new InfraredFrame(m_sensor.m_infrared); }
  }

  public sealed class MultiSourceFrame
  {
    internal MultiSourceFrame(KinectSensor sensor, FrameSourceTypes types)
    {
      if ((types & FrameSourceTypes.Color) != 0) ColorFrameReference = new ColorFrameReference(sensor);
      if ((types & FrameSourceTypes.Depth) != 0) DepthFrameReference = new DepthFrameReference(sensor);
      if ((types & FrameSourceTypes.Infrared) != 0) InfraredFrameReference = new InfraredFrameReference(sensor);
    }

    public ColorFrameReference ColorFrameReference { get; private set; }
    public DepthFrameReference DepthFrameReference { get; private set; }
    public InfraredFrameReference InfraredFrameReference { get; private set; }
  }

  public sealed class MultiSourceFrameReference
  {
    private readonly MultiSourceFrame m_frame;
    internal MultiSourceFrameReference(MultiSourceFrame frame) { m_frame = frame; }
    /// <summary>
    /// Always hands back the same frame and never null, whereas the SDK's reference may give null
    /// once the frame is no longer available.
    /// </summary>
    public MultiSourceFrame AcquireFrame() { return m_frame; }
  }

  public sealed class MultiSourceFrameArrivedEventArgs : EventArgs
  {
    internal MultiSourceFrameArrivedEventArgs(MultiSourceFrameReference reference) { FrameReference = reference; }
    public MultiSourceFrameReference FrameReference { get; private set; }
  }

  public sealed class MultiSourceFrameReader : IDisposable
  {
    private readonly Timer m_timer;

    internal MultiSourceFrameReader(KinectSensor sensor, FrameSourceTypes types)
    {
      MultiSourceFrameReference reference = new MultiSourceFrameReference(new MultiSourceFrame(sensor, types));
      m_timer = new Timer(s =>
      {
        EventHandler<MultiSourceFrameArrivedEventArgs> arrived = MultiSourceFrameArrived;
        if (arrived != null && sensor.IsOpen) arrived(this, new MultiSourceFrameArrivedEventArgs(reference));
        try { m_timer.Change(33, Timeout.Infinite); } catch (ObjectDisposedException) { }
      }, null, Timeout.Infinite, Timeout.Infinite);
      m_timer.Change(0, Timeout.Infinite);
    }

    public event EventHandler<MultiSourceFrameArrivedEventArgs> MultiSourceFrameArrived;

    public void Dispose() { m_timer.Dispose(); }
  }

  public sealed class CoordinateMapper
  {
    private const float F = 365, Cx = 256, Cy = 212;
    private PointF[] m_table;

    public PointF[] GetDepthFrameToCameraSpaceTable()
    {
      if (m_table != null) return m_table;
      PointF[] table = m_table = new PointF[512 * 424];
      for (int v = 0; v < 424; v++)
        for (int u = 0; u < 512; u++)
          table[v * 512 + u] = new PointF { X = (u - Cx) / F, Y = (Cy - v) / F };
      return table;
    }

    /// <summary>Points in metres (x right, y up, z away); minus infinity where there is no reading.</summary>
    public void MapDepthFrameToCameraSpace(ushort[] depthFrameData, CameraSpacePoint[] cameraSpacePoints)
    {
      PointF[] table = GetDepthFrameToCameraSpaceTable();
      for (int i = 0; i < depthFrameData.Length; i++)
      {
        float z = depthFrameData[i] == 0 ? float.NegativeInfinity : depthFrameData[i] / 1000f;
        cameraSpacePoints[i] = new CameraSpacePoint { X = table[i].X * z, Y = table[i].Y * z, Z = z };
      }
    }

    public void MapDepthFrameToColorSpace(ushort[] depthFrameData, ColorSpacePoint[] colorSpacePoints)
    {
      for (int i = 0; i < depthFrameData.Length; i++)
        colorSpacePoints[i] = new ColorSpacePoint { X = (i % 512 + 0.5f) * 1920 / 512 - 0.5f, Y = (i / 512 + 0.5f) * 1080 / 424 - 0.5f };
    }
  }

  public sealed class KinectSensor
  {
    private static KinectSensor s_default;
    internal readonly byte[] m_color = new byte[1920 * 1080 * 4];
    internal readonly ushort[] m_depth = new ushort[512 * 424];
    internal readonly ushort[] m_infrared = new ushort[512 * 424];

    private KinectSensor(string colorPath, string depthPath)
    {
      using (Bitmap color = new Bitmap(Image.FromFile(colorPath), 1920, 1080))
      using (Bitmap small = new Bitmap(color, 512, 424))
      {
        for (int y = 0; y < 1080; y++)
          for (int x = 0; x < 1920; x++)
          {
            Color c = color.GetPixel(x, y);
            int i = (y * 1920 + x) * 4;
            m_color[i] = c.B;
            m_color[i + 1] = c.G;
            m_color[i + 2] = c.R;
            m_color[i + 3] = 255;
          }
        for (int y = 0; y < 424; y++)
          for (int x = 0; x < 512; x++)
            m_infrared[y * 512 + x] = (ushort)(small.GetPixel(x, y).GetBrightness() * 65535);
      }
      using (Bitmap depth = new Bitmap(Image.FromFile(depthPath), 512, 424))
        for (int y = 0; y < 424; y++)
          for (int x = 0; x < 512; x++)
            m_depth[y * 512 + x] = (ushort)(depth.GetPixel(x, y).R * 16);
      CoordinateMapper = new CoordinateMapper();
    }

    /// <summary>The sensor, or null when none is attached.</summary>
    public static KinectSensor GetDefault()
    {
      string color = Environment.GetEnvironmentVariable("FIREFLY_KINECT_COLOR");
      string depth = Environment.GetEnvironmentVariable("FIREFLY_KINECT_DEPTH");
      if (s_default == null && !string.IsNullOrEmpty(color) && !string.IsNullOrEmpty(depth)) s_default = new KinectSensor(color, depth);
      return s_default;
    }

    public bool IsOpen { get; private set; }
    public CoordinateMapper CoordinateMapper { get; private set; }

    public void Open() { IsOpen = true; }
    public void Close() { IsOpen = false; }

    public MultiSourceFrameReader OpenMultiSourceFrameReader(FrameSourceTypes enabledFrameSourceTypes)
    {
      return new MultiSourceFrameReader(this, enabledFrameSourceTypes);
    }
  }
}
