using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Example;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
  public class KinectTests
  {
    /// <summary>
    /// The sensors' pictures: colour red on the left half and blue on the right; depth grey 100
    /// (1600 mm) on the left and 50 (800 mm) on the right.
    /// </summary>
    static KinectTests()
    {
      string folder = Path.Combine(Path.GetTempPath(), "firefly-kinect");
      Directory.CreateDirectory(folder);
      foreach (string name in new[] { "color", "depth" })
      {
        using (Bitmap picture = new Bitmap(640, 480))
        using (Graphics g = Graphics.FromImage(picture))
        {
          g.FillRectangle(new SolidBrush(name == "color" ? Color.Red : Color.FromArgb(100, 100, 100)), 0, 0, 320, 480);
          g.FillRectangle(new SolidBrush(name == "color" ? Color.Blue : Color.FromArgb(50, 50, 50)), 320, 0, 320, 480);
          picture.Save(Path.Combine(folder, name + ".png"));
        }
        Environment.SetEnvironmentVariable("FIREFLY_KINECT_" + name.ToUpper(), Path.Combine(folder, name + ".png"));
      }
    }

    private static Host Stream(string component, params string[] lines)
    {
      Host h = Definition.Run("add k " + component, "add parts Bitmap Decompose", "wire k.B parts.Bmp");
      foreach (string line in lines) h.Run(line);
      h.Run("solve");
      return h;
    }

    /// <summary>Deletes a component and brings it back with its wires, as an undo does, then solves all.</summary>
    private static void Undelete(Host h, string name, params string[] wires)
    {
      h.Run("delete " + name);
      h.Document.AddObject(h[name], false);
      foreach (string wire in wires) h.Run(wire);
      h.Run("solve 1 1");
    }

    [Fact]
    public void KinectV1ColorStream()
    {
      Host h = Stream("Kinect V1 Color Stream");
      Definition.Until(h, () => (int)h.Output("parts.Rx")[0] > 0);
      Assert.Equal(new object[] { 160 }, h.Output("parts.Rx"));
      Assert.Equal(new object[] { 255, 0 }, new[] { h.Output("parts.R")[0], h.Output("parts.R")[159] });
      Assert.Equal(255, h.Output("parts.B")[159]);
      h.Run("menu k 80px x 60px");
      Definition.Until(h, () => (int)h.Output("parts.Rx")[0] == 80);
      // Brought back after a delete, it takes frames again (more than the one it may have left).
      Undelete(h, "k", "wire k.B parts.Bmp");
      h.Run("menu k 160px x 120px");
      Definition.Until(h, () => (int)h.Output("parts.Rx")[0] == 160);
      h.Run("menu k 80px x 60px");
      Definition.Until(h, () => (int)h.Output("parts.Rx")[0] == 80);
      // The pause button stops the stream re-solving itself.
      h.Run("click k 215 155");
      Thread.Sleep(60);
      h.Document.RunScheduledSolution();
      Assert.False(h.Document.RunScheduledSolution());
      h.Run("render " + Path.GetTempFileName() + ".png");
    }

    [Fact]
    public void KinectV1DepthStream()
    {
      Host h = Stream("Kinect V1 Depth Stream", "set k.C false");
      Definition.Until(h, () => (int)h.Output("parts.Rx")[0] > 0);
      // Grey is the inverted depth: 1600 mm gives ~100 = 155.
      Assert.Equal(new object[] { 155, 205 }, new[] { h.Output("parts.G")[0], h.Output("parts.G")[159] });
      Undelete(h, "k", "wire k.B parts.Bmp");
      h.Run("set k.C true");
      Definition.Until(h, () => h.Output("parts.G").Count > 0 && (int)h.Output("parts.G")[0] != 155);
      h.Run("set k.C false");
      Definition.Until(h, () => h.Output("parts.G").Count > 0 && (int)h.Output("parts.G")[0] == 155);
      h.Run("render " + Path.GetTempFileName() + ".png");
    }

    /// <summary>The depth stream into a component that turns depth pixels into points.</summary>
    private static Host Points(string component, string input = "k.B")
    {
      Host h = Definition.Run("add k Kinect V1 Depth Stream", "add p " + component, "wire " + input + " p.Bmp", "solve");
      Definition.Until(h, () => h.Output("p.Pt").Count > 0);
      h.Run("solve 1 1");
      return h;
    }

    [Fact]
    public void KinectV1DepthToPoint()
    {
      Host h = Points("Kinect V1 Depth To Point");
      Assert.Equal(160 * 120, h.Output("p.Pt").Count);
      // The bottom-left pixel, 1.6 m away: x to the right, y away from the sensor, z up.
      Point3d p = (Point3d)h.Output("p.Pt")[0];
      Assert.Equal(-160 * 1.6 / 285.63, p.X, 3);
      Assert.Equal(1.6, p.Y, 3);
      Assert.Equal((120 - 239) * 1.6 / 285.63, p.Z, 3);
      // Thinning at random keeps about half; a region of the bitmap keeps its depth points.
      h.Run("set p.R 0.5");
      h.Run("add region Image Region");
      h.Run("wire k.B region.Bmp");
      h.Run("add q Kinect V1 Depth To Point");
      h.Run("wire region.Bmp q.Bmp");
      h.Run("solve 1 1");
      Assert.InRange(h.Output("p.Pt").Count, 8000, 11200);
      Assert.NotEqual(Point3d.Origin, (Point3d)h.Output("q.Pt")[0]);
      Definition.NotABitmap("Kinect V1 Depth To Point");
    }

    [Fact]
    public void KinectDepthToPointObsolete()
    {
      Host h = Points("Depth_To_Point_OBSOLETE");
      Assert.Equal(160 * 120, h.Output("p.Pt").Count);
      Assert.Equal(1.6, ((Point3d)h.Output("p.Pt")[0]).Y, 3);
    }

    [Fact]
    public void KinectV2VideoStream()
    {
      Host h = Stream("Kinect V2 Video Stream");
      Definition.Until(h, () => h.Output("parts.R").Count > 0 && (int)h.Output("parts.R")[10] == 255);
      Assert.Equal(new object[] { 384 }, h.Output("parts.Rx"));
      Assert.Equal(255, h.Output("parts.B")[370]);
      // Depth, at half resolution: 1600 mm is grey 185 over the sensor's 500 to 4500 mm.
      h.Run("menu k Depth");
      Definition.Until(h, () => h.Output("parts.R").Count > 0 && (int)h.Output("parts.Rx")[0] == 256 && (int)h.Output("parts.R")[10] == 185);
      h.Run("render " + Path.GetTempFileName() + ".png");
      // Deleted, brought back and deleted again beside a mesh, it leaves the sensor open.
      h.Run("add m Kinect V2 Mesh Reconstruction");
      Undelete(h, "k", "wire k.B parts.Bmp");
      h.Run("delete k");
      Assert.True(Firefly.Kinect.V2.KinectManager.Sensor.IsOpen);
      h.Close();
    }

    [Fact]
    public void KinectV2MeshReconstruction()
    {
      Host h = Definition.Run("add m Kinect V2 Mesh Reconstruction", "solve");
      Definition.Until(h, () => h.Output("m.M").Count > 0 && h.Output("m.M")[0] != null);
      Mesh mesh = (Mesh)h.Output("m.M")[0];
      Assert.Equal(512 * 424, mesh.Vertices.Count);
      // Vertex 0 is the top-left depth pixel, 1.6 m away; its colour comes from the colour frame.
      Assert.Equal(-256 / 365.0 * 1.6, mesh.Vertices[0].X, 3);
      Assert.Equal(1.6, mesh.Vertices[0].Y, 3);
      Assert.Equal(212 / 365.0 * 1.6, mesh.Vertices[0].Z, 3);
      Assert.Equal(Color.Red.ToArgb(), mesh.VertexColors[0].ToArgb());
      // Deleted, brought back and deleted again beside a video stream, it leaves the sensor open.
      h.Run("add k Kinect V2 Video Stream");
      h.Run("solve");
      Undelete(h, "m");
      h.Run("delete m");
      Assert.True(Firefly.Kinect.V2.KinectManager.Sensor.IsOpen);
      h.Close();
    }
  }
}
