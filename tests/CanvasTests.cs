using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Example;
using Firefly_X;
using Xunit;

namespace Tests
{
  public class CanvasTests
  {
    // A 2x2 bitmap: red and green along the bottom row, blue and yellow on top.
    private static Host Source()
    {
      return Definition.Run("add bmp Bitmap Recompose", "set bmp.R 255;0;0;255", "set bmp.G 0;255;0;255",
        "set bmp.B 0;0;255;0", "set bmp.A 255;255;255;255", "set bmp.Rx 2", "set bmp.Ry 2");
    }

    private static Color Pixel(Host h, int x, int y)
    {
      string file = Path.Combine(Definition.Folder(), "canvas.png");
      h.Run("render " + file);
      using (Bitmap picture = new Bitmap(file)) return picture.GetPixel(x, y);
    }

    [Fact]
    public void BitmapPainter()
    {
      Host h = Source();
      h.Run("add paint Bitmap Painter");
      h.Run("wire bmp.Bmp paint.Bmp");
      h.Run("solve");
      Assert.Same(h.Output("bmp.Bmp")[0], h.Output("paint.Bmp")[0]);
      // The tile starts at 240x180 with the picture 6 in from its edges; its top left is blue.
      RectangleF tile = h["paint"].Attributes.Bounds;
      Assert.Equal(Color.Blue.ToArgb(), Pixel(h, (int)tile.X + 40, (int)tile.Y + 40).ToArgb());
      h.Run("drag paint 238 90 338 90");
      Assert.Equal(340, h["paint"].Attributes.Bounds.Width);
      Assert.Equal(Color.Lime.ToArgb(), Pixel(h, (int)tile.X + 300, (int)tile.Y + 140).ToArgb());
    }

    [Fact]
    public void Snapshot()
    {
      string folder = Definition.Folder();
      Host h = Source();
      h.Run("add snap Snapshot");
      h.Run("wire bmp.Bmp snap.Bmp");
      h.Run("set snap.Directory " + folder);
      h.Run("set snap.Name my shot.png");
      h.Run("solve");
      Assert.False(File.Exists(Path.Combine(folder, "my_shot.png")));
      // The save button is the 24-unit square at the bottom right of the picture.
      h.Run("click snap 215 155");
      using (Bitmap saved = new Bitmap(Path.Combine(folder, "my_shot.png")))
      {
        Assert.Equal(Color.Blue.ToArgb(), saved.GetPixel(0, 0).ToArgb());
        Assert.Equal(Color.Lime.ToArgb(), saved.GetPixel(1, 1).ToArgb());
      }
      // A name no picture format takes is reported, and the next solve goes on as before.
      h.Run("set snap.Name shot.xyz");
      h.Run("click snap 215 155");
      Assert.Contains(h.Print("snap"), l => l.StartsWith("snap Warning:"));
      h.Run("solve 1 1");
      Assert.Single(h.Output("snap.Bmp"));
    }

    private static Host Sequence(string component, string folder)
    {
      Host h = Source();
      h.Run("add seq " + component);
      h.Run("wire bmp.Bmp seq.B");
      h.Run("set seq.N 3");
      h.Run("set seq.I 10");
      h.Run("set seq.D " + folder);
      h.Run("set seq.F frame");
      return h;
    }

    [Fact]
    public void SnapshotSequence()
    {
      string folder = Definition.Folder();
      Host h = Sequence("Snapshot Sequence", folder);
      h.Run("solve 2 20");
      Assert.Empty(Directory.GetFiles(folder));
      h.Run("set seq.S true");
      h.Run("solve 6 20");
      Assert.Equal(new[] { "frame_0.png", "frame_1.png", "frame_2.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
      // The Start tab under the component starts a run too.
      foreach (string f in Directory.GetFiles(folder)) File.Delete(f);
      h.Run("set seq.T 0");
      h.Run("click seq 10 " + (h["seq"].Attributes.Bounds.Height - 5));
      h.Run("solve 6 20");
      Assert.Equal(3, Directory.GetFiles(folder, "*.bmp").Length);
    }

    [Fact]
    public void SnapshotSequenceObsolete()
    {
      string folder = Definition.Folder();
      Host h = Sequence("Bitmap_Snapshot_Sequence_OBSOLETE", folder);
      h.Run("solve 2 20");
      Assert.Empty(Directory.GetFiles(folder));
      h.Run("click seq 10 " + (h["seq"].Attributes.Bounds.Height - 5));
      h.Run("solve 6 20");
      Assert.Equal(3, Directory.GetFiles(folder, "frame_*.png").Length);
    }

    [Fact]
    public void AdditiveTimeLapse()
    {
      Host h = Definition.Run("add bmp Bitmap Recompose", "set bmp.R 10;20;30", "set bmp.G 0;0;0", "set bmp.B 0;0;0",
        "set bmp.A 255;255;255", "set bmp.Rx 3", "set bmp.Ry 1", "add tl Additive Time Lapse", "wire bmp.Bmp tl.Bmp",
        "add parts Bitmap Decompose", "wire tl.Bmp parts.Bmp", "solve 2 1");
      // Column n comes from the nth solution; the rest is still white.
      Assert.Equal(new object[] { 10, 20, 255 }, h.Output("parts.R").ToArray());
      h.Run("drag tl 120 177 120 277");
      Assert.Equal(280, h["tl"].Attributes.Bounds.Height);
      Definition.NotABitmap("Additive Time Lapse");
    }

    [Fact]
    public void ConvolutionFilter()
    {
      Host h = Source();
      h.Run("add conv Convolution Filter");
      h.Run("wire bmp.Bmp conv.Bmp");
      h.Run("set conv.M 1;0;0;0;1;0;0;0;1");
      h.Run("solve");
      h.Run("drag conv 147 60 247 60");
      Assert.Equal(250, h["conv"].Attributes.Bounds.Width);
    }

    private static DraggableRectResize Bar(Host h, int index)
    {
      return (DraggableRectResize)((Wave_Builder_Attributes)h["time"].Attributes).Draggables[index];
    }

    [Fact]
    public void TimeLine()
    {
      Host h = Definition.Run("add time Time Line", "solve");
      // The first bar covers 50 to 100 of the 228-unit-wide area: 1.1 s to 2.2 s of the 5 s cycle.
      Assert.Equal(new object[] { false }, h.Output("time.E1"));
      // Its left edge (inner x 50, the bar row is 22 to 37 below the top of the inner area).
      h.Run("drag time 56 35 6 35");
      Assert.Equal(0, Bar(h, 0).Time0, 6);
      h.Run("solve 1 1");
      Assert.Equal(new object[] { true }, h.Output("time.E1"));
      // Sliding further than the bar's length keeps its length.
      h.Run("drag time 30 35 140 35");
      Assert.Equal(100 / 228.0 * 5, Bar(h, 0).Time1 - Bar(h, 0).Time0, 6);
      // Add twice, then Remove: the outputs are E1, E2.
      h.Run("click time 17 17");
      h.Run("click time 17 17");
      Assert.Equal(new[] { "E1", "E2", "E3" }, ((Grasshopper.Kernel.IGH_Component)h["time"]).Params.Output.Select(p => p.NickName));
      h.Run("click time 39 17");
      Assert.Equal(new[] { "E1", "E2" }, ((Grasshopper.Kernel.IGH_Component)h["time"]).Params.Output.Select(p => p.NickName));
      // Play: the time line re-solves itself until the play head reaches the second bar.
      double start = Bar(h, 1).Time0;
      h.Run("click time 217 17");
      Definition.Until(h, () => h.Output("time.E2").Single().ToString() == "True", 300);
      Assert.InRange(((TimeLine)h["time"]).normalized_time * 5, start, Bar(h, 1).Time1);
      // Pause: nothing more is scheduled.
      h.Run("click time 195 17");
      Thread.Sleep(30);
      h.Document.RunScheduledSolution();
      Assert.Equal(DateTime.MaxValue, h.Document.ScheduledTime);
    }
  }
}
