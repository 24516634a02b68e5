/*
 * Tests the vision components on one tiny known bitmap: Source builds it with Bitmap Recompose,
 * Filter passes it through a component and takes the result apart again with Bitmap Decompose, and
 * Channel reads one channel back as ints, so each test compares plain pixel lists. Each Host keeps
 * its definition between Run calls, so a test can change an input or menu, solve again and check
 * the new result. Tests of vectors, samplers, tracers and meshes read the component's own outputs
 * instead.
 */
using System.Drawing;
using System.Linq;
using Example;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
  public class VisionTests
  {
    // A 3x2 bitmap; item y*3+x is pixel (x, y), y = 0 the bottom row.
    private const string R = "10;20;30;40;50;60", G = "0;100;200;50;150;250", B = "255;0;128;64;32;16";

    /// <summary>
    /// The defaults give the 3x2 test bitmap, fully opaque; any channel list or size can be
    /// replaced by name, as BitmapRecompose does with a shorter alpha list.
    /// </summary>
    private static Host Source(string r = R, string g = G, string b = B, string a = "255;255;255;255;255;255", int rx = 3, int ry = 2)
    {
      return Definition.Run("add bmp Bitmap Recompose", "set bmp.R " + r, "set bmp.G " + g, "set bmp.B " + b,
        "set bmp.A " + a, "set bmp.Rx " + rx, "set bmp.Ry " + ry);
    }

    /// <summary>The source through a component, taken apart by Bitmap Decompose.</summary>
    private static Host Filter(string component, params string[] lines)
    {
      Host h = Source();
      h.Run("add f " + component);
      h.Run("wire bmp.Bmp f.Bmp");
      foreach (string line in lines) h.Run(line);
      h.Run("add parts Bitmap Decompose");
      // The first output is wired by its own nickname, so filters that name their bitmap output
      // differently can share this helper.
      h.Run("wire f." + ((IGH_Component)h["f"]).Params.Output[0].NickName + " parts.Bmp");
      h.Run("solve");
      return h;
    }

    private static int[] Channel(Host h, string channel)
    {
      // Decompose gives one boxed int per pixel in the y*3+x order above, and the lists of several
      // bitmaps follow one another.
      return h.Output("parts." + channel).Cast<int>().ToArray();
    }

    [Fact]
    public void BitmapRecompose()
    {
      Host h = Source(a: "255;255;255;255");
      h.Run("add parts Bitmap Decompose");
      h.Run("wire bmp.Bmp parts.Bmp");
      h.Run("solve");
      // Missing alpha items leave those pixels fully transparent.
      Assert.Equal(new[] { 255, 255, 255, 255, 0, 0 }, Channel(h, "A"));
      // Two widths give two bitmaps, each keeping its own.
      h.Run("set bmp.Rx 3;2");
      h.Run("solve");
      Assert.Equal(new object[] { 3, 2 }, h.Output("parts.Rx"));
    }

    [Fact]
    public void BitmapDecompose()
    {
      Host h = Source();
      h.Run("add parts Bitmap Decompose");
      h.Run("wire bmp.Bmp parts.Bmp");
      h.Run("solve");
      Assert.Equal(new[] { 10, 20, 30, 40, 50, 60 }, Channel(h, "R"));
      Assert.Equal(new object[] { 3 }, h.Output("parts.Rx"));
      Assert.Equal(new object[] { 2 }, h.Output("parts.Ry"));
    }

    [Fact]
    public void BitmapInfo()
    {
      Host h = Source(rx: 2, ry: 3);
      h.Run("add info Bitmap Info");
      h.Run("wire bmp.Bmp info.Bmp");
      h.Run("solve");
      Assert.Equal(new object[] { 2 }, h.Output("info.Rx"));
      Assert.Equal(new object[] { 3 }, h.Output("info.Ry"));
    }

    [Fact]
    public void GammaCorrection()
    {
      Host h = Filter("Gamma Correction", "set bmp.R 0;64;128;255;255;255", "set f.G 2");
      // Each value fits 255·(v/255)^(1/G): 64 with G 2 gives 127.75, so 128, and 128 gives 180.7,
      // so 181.
      Assert.Equal(new[] { 0, 128, 181, 255, 255, 255 }, Channel(h, "R"));
      // The exponent is limited to 1/5..5.
      h.Run("set f.G 100");
      h.Run("solve");
      // At the limit of 5, 64 gives 255·(64/255)^0.2 ≈ 193.4 and 128 gives ≈ 222.2.
      Assert.Equal(new[] { 0, 193, 222, 255, 255, 255 }, Channel(h, "R"));
    }

    [Fact]
    public void Invert()
    {
      Host h = Filter("Invert", "set bmp.A 255;0;255;255;255;255");
      // Colour channels become 255 minus the value, 10 to 245, while alpha, even the 0, passes
      // through unchanged.
      Assert.Equal(new[] { 245, 235, 225, 215, 205, 195 }, Channel(h, "R"));
      Assert.Equal(new[] { 255, 0, 255, 255, 255, 255 }, Channel(h, "A"));
    }

    [Fact]
    public void Blur()
    {
      Host h = Filter("Blur", "set f.Iter 1");
      Assert.Equal(new[] { 20, 27, 35, 35, 42, 50 }, Channel(h, "R"));
    }

    [Fact]
    public void ColorCorrection()
    {
      Host h = Filter("Color Correction", "set f.R 2", "set f.G 2");
      // Each channel is multiplied by its factor and cut at 255: G 200, 150 and 250 doubled all
      // give 255.
      Assert.Equal(new[] { 20, 40, 60, 80, 100, 120 }, Channel(h, "R"));
      Assert.Equal(new[] { 0, 200, 255, 100, 255, 255 }, Channel(h, "G"));
      Definition.NotABitmap("Color Correction");
    }

    [Fact]
    public void Contrast()
    {
      Host h = Filter("Contrast", "set f.C 0.8");
      Assert.Equal(new[] { 0, 57, 255, 0, 185, 255 }, Channel(h, "G"));
      // Two multipliers give two bitmaps, the first keeping its own pixels.
      h.Run("set f.C 0;0.8");
      h.Run("solve");
      // A multiplier of 0 flattens every value to 127.
      Assert.Equal(new[] { 127, 127, 127, 127, 127, 127, 0, 57, 255, 0, 185, 255 }, Channel(h, "G"));
    }

    [Fact]
    public void EdgeDetection()
    {
      Host h = Filter("Edge Detection");
      // Each value fits |right − left| along its row with wrap-around: pixel (0,0) has 30 on its
      // left and 20 on its right, giving 10.
      Assert.Equal(new[] { 10, 20, 10, 10, 20, 10 }, Channel(h, "R"));
      // Horizontal edges only: on two rows that wrap around, the rows above and below are one.
      h.Run("set f.E 0");
      h.Run("solve");
      Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, Channel(h, "R"));
    }

    [Fact]
    public void Emboss()
    {
      Assert.Equal(new[] { 108, 168, 108, 108, 168, 108 }, Channel(Filter("Emboss"), "R"));
    }

    [Fact]
    public void ImageRegion()
    {
      Host h = Filter("Image Region");
      Assert.Equal(new[] { 20 }, Channel(h, "R"));
      h.Run("set f.Pt1 1,1,0");
      h.Run("set f.Pt2 0,0,0");
      h.Run("solve");
      Assert.Equal(new[] { 10, 20 }, Channel(h, "R"));
    }

    [Fact]
    public void ResizeBitmap()
    {
      Host h = Filter("Resize Bitmap", "set f.Rx 1", "set f.Ry 9");
      // At least 2, at most the input's size.
      Assert.Equal(new object[] { 2 }, h.Output("parts.Rx"));
      Assert.Equal(new object[] { 2 }, h.Output("parts.Ry"));
      // The 2x2 result keeps the first two columns of each row, R 10, 20 and 40, 50.
      Assert.Equal(new[] { 10, 20, 40, 50 }, Channel(h, "R"));
    }

    [Fact]
    public void Laplacian()
    {
      // The values fit |4p − the sum of the four neighbours| with wrap-around: pixel (0,0), 10,
      // has 30, 20, 40 and 40 round it, so |40 − 130| = 90.
      Assert.Equal(new[] { 90, 60, 30, 30, 60, 90 }, Channel(Filter("Laplacian"), "R"));
    }

    [Fact]
    public void Sobel()
    {
      Assert.Equal(new[] { 40, 80, 40, 40, 80, 40 }, Channel(Filter("Sobel"), "R"));
    }

    [Fact]
    public void Sharpen()
    {
      // Negative sums are cut to 0.
      Assert.Equal(new[] { 0, 0, 255, 0, 250, 255 }, Channel(Filter("Sharpen"), "G"));
    }

    [Fact]
    public void FlipImage()
    {
      Host h = Filter("Flip Image");
      Assert.Equal(new[] { 30, 20, 10, 60, 50, 40 }, Channel(h, "R"));
      h.Run("set f.Y true");
      h.Run("solve");
      // With Y set the image is flipped both ways, not just by rows: the bottom row becomes 60,
      // 50, 40.
      Assert.Equal(new[] { 60, 50, 40, 30, 20, 10 }, Channel(h, "R"));
      h.Run("set f.Y false;true");
      h.Run("solve");
      Assert.Equal(new[] { 30, 20, 10, 60, 50, 40, 60, 50, 40, 30, 20, 10 }, Channel(h, "R"));
    }

    [Fact]
    public void ReplaceColor()
    {
      Host h = Filter("Replace Color", "set f.Cf 20,100,0", "set f.Cr 200,0,50");
      // Only pixel 1, which is exactly 20,100,0, takes the replacement colour 200,0,50.
      Assert.Equal(new[] { 10, 200, 30, 40, 50, 60 }, Channel(h, "R"));
      Assert.Equal(new[] { 255, 50, 128, 64, 32, 16 }, Channel(h, "B"));
      // Reverse Fill shifts every colour but the one found.
      h.Run("menu f Reverse Fill");
      h.Run("solve");
      // The values fit a shift by Cr − Cf = (180, −100, 50), cut to 0..255, on every pixel but
      // pixel 1: R 10 becomes 190 and G 50 becomes 0.
      Assert.Equal(new[] { 190, 20, 210, 220, 230, 240 }, Channel(h, "R"));
      Assert.Equal(new[] { 0, 100, 100, 0, 50, 150 }, Channel(h, "G"));
    }

    [Fact]
    public void BrightnessAndSaturation()
    {
      Host h = Filter("Brightness and Saturation", "set f.S 0");
      // Saturation 0 leaves the grey 0.3R + 0.59G + 0.11B: pixel 0 gives 3 + 28.05 ≈ 31 and pixel
      // 1 gives 6 + 59 = 65.
      Assert.Equal(new[] { 31, 65, 141, 48, 107, 167 }, Channel(h, "G"));
      h.Run("set f.S 1");
      h.Run("set f.B 2");
      h.Run("solve");
      Assert.Equal(new[] { 0, 200, 255, 100, 255, 255 }, Channel(h, "G"));
    }

    [Fact]
    public void BitmapThreshold()
    {
      Host h = Filter("Bitmap Threshold", "set f.t 0.3");
      // Against that same grey divided by 255, 65/255 ≈ 0.25 stays black and 107/255 ≈ 0.42 turns
      // white.
      Assert.Equal(new[] { 0, 0, 255, 0, 255, 255 }, Channel(h, "R"));
    }

    [Fact]
    public void TestColor()
    {
      Host h = Definition.Run("add t Test Color", "set t.A 100,100,100", "set t.B 110,90,100", "solve");
      Assert.Equal(new object[] { true }, h.Output("t.P"));
      h.Run("set t.T 0.99");
      h.Run("solve");
      Assert.Equal(new object[] { false }, h.Output("t.P"));
    }

    [Fact]
    public void Exposure()
    {
      Host h = Filter("Exposure (Accumulative)", "set f.T 0.5");
      Assert.Equal(new[] { 5, 10, 15, 20, 25, 30 }, Channel(h, "R"));
      h.Run("solve 2 1");
      // The values fit a running mix of half the stored value and half the source, shown
      // truncated: for R 10, 5 then 7.5 then 8.75, printed 8.
      Assert.Equal(new[] { 8, 17, 26, 35, 43, 52 }, Channel(h, "R"));
    }

    [Fact]
    public void BitmapSampler()
    {
      Host h = Source();
      h.Run("add s Bitmap Sampler");
      h.Run("wire bmp.Bmp s.Bmp");
      h.Run("set s.Pt 0.5,1,0");
      h.Run("solve");
      Assert.Equal(Color.FromArgb(50, 150, 32).ToArgb(), ((Color)h.Output("s.S")[0]).ToArgb());
      h.Run("menu s Red Channel");
      Assert.Equal(new object[] { 50 }, h.Output("s.S"));
      // Points outside the unit square wrap around.
      h.Run("set s.Pt -1,0,0");
      h.Run("solve");
      Assert.Equal(new object[] { 30 }, h.Output("s.S"));
    }

    [Fact]
    public void VideoAverages()
    {
      Host h = Source();
      h.Run("add avg Video Averages");
      h.Run("wire bmp.Bmp avg.Bmp");
      h.Run("solve");
      // The colour is the channel means: R 210/6 = 35, G 750/6 = 125, B 495/6 = 82.5, shown 82.
      Assert.Equal(Color.FromArgb(35, 125, 82).ToArgb(), ((Color)h.Output("avg.C")[0]).ToArgb());
      Assert.Equal(new Vector3d(0, 0, 0), (Vector3d)h.Output("avg.V")[0]);
      // Blue weight B - (R + G) / 2: 250 at (0, 0), 13 at (2/3, 0), 19 at (0, 1/2).
      Point3d blue = (Point3d)h.Output("avg.B")[0];
      // 282 is the sum of the positive weights 250 + 13 + 19; the others, −60, −68 and −139, count
      // for nothing, so X = 13·(2/3)/282.
      Assert.Equal(13.0 * 2 / 3 / 282, blue.X, 9);
      Assert.Equal(19.0 / 2 / 282, blue.Y, 9);
    }

    /// <summary>A ramp brightening to the right: intensity gradient (0.392, 0) everywhere.</summary>
    private static Vector3d FirstVector(string component)
    {
      Host h = Source("0;100;200;0;100;200", "0;100;200;0;100;200", "0;100;200;0;100;200");
      h.Run("add f " + component);
      h.Run("wire bmp.Bmp f.Bmp");
      h.Run("set f.N 1");
      h.Run("solve");
      // With N 1 there is one vector per pixel, six in all.
      Assert.Equal(6, h.Output("f.V").Count);
      return (Vector3d)h.Output("f.V")[0];
    }

    [Fact]
    public void GradientVector()
    {
      Vector3d v = FirstVector("Gradient Vector");
      Assert.Equal(12 * 100 / 255.0, v.X, 9);
      Assert.Equal(0, v.Y, 9);
    }

    [Fact]
    public void ContourVector()
    {
      Vector3d v = FirstVector("Contour Vector");
      Assert.Equal(0, v.X, 9);
      // The contour vector is the gradient turned a quarter turn clockwise: (g, 0) becomes (0,
      // −g).
      Assert.Equal(-12 * 100 / 255.0, v.Y, 9);
      Definition.NotABitmap("Contour Vector");
    }

    [Fact]
    public void SwirlVector()
    {
      Vector3d v = FirstVector("Swirl Vector");
      // The swirl vector fits the sum of the gradient and contour vectors, (g, −g).
      Assert.Equal(12 * 100 / 255.0, v.X, 9);
      Assert.Equal(-12 * 100 / 255.0, v.Y, 9);
      Definition.NotABitmap("Swirl Vector");
    }

    [Fact]
    public void BitmapTracer()
    {
      Host h = Source("0;100;200;0;100;200", "0;100;200;0;100;200", "0;100;200;0;100;200");
      h.Run("add t Bitmap Tracer");
      h.Run("wire bmp.Bmp t.Bmp");
      h.Run("set t.N 5");
      h.Run("solve 3 1");
      // Each seed steps along the contour (gy, -gx) once a solution.
      foreach (Polyline line in h.Output("t.L").Cast<Polyline>().Where(l => l[0].Y > 1))
      {
        Assert.True(line.Count >= 2);
        Assert.Equal(-100 / 255.0, line[1].Y - line[0].Y, 9);
        Assert.Equal(line[0].X, line[1].X, 9);
      }
      Assert.Equal(5, h.Output("t.L").Count);
      // On a field from (10, 5), a seed over the flat first column (x below 18) stays put.
      h = Source("0;0;200;0;0;200", "0;0;200;0;0;200", "0;0;200;0;0;200");
      foreach (string line in new[] { "add t Bitmap Tracer", "wire bmp.Bmp t.Bmp", "set t.N 30", "set t.Sx 10 to 34", "set t.Sy 5 to 23", "solve 2 1" }) h.Run(line);
      Assert.All(h.Output("t.L").Cast<Polyline>(), l => Assert.Equal(l[0].X < 18, l.Count == 1));
    }

    [Fact]
    public void MeshFromImage()
    {
      Host h = Source();
      h.Run("add m Mesh From Image");
      h.Run("wire bmp.Bmp m.Bmp");
      h.Run("solve");
      Mesh mesh = (Mesh)h.Output("m.M")[0];
      Assert.Equal(6, mesh.Vertices.Count);
      // One vertex per pixel, so 3x2 pixels give 2x1 quads.
      Assert.Equal(2, mesh.Faces.Count);
      // Vertex 4 is pixel (1, 1): at (12, 18), raised by its luminance / 100.
      Assert.Equal(12, mesh.Vertices[4].X);
      Assert.Equal(18, mesh.Vertices[4].Y);
      // 1.0702 is (0.3·50 + 0.59·150 + 0.11·32)/100 = 107.02/100, using the same grey weights as
      // Brightness and Saturation.
      Assert.Equal(1.0702, mesh.Vertices[4].Z, 5);
      Assert.Equal(Color.FromArgb(50, 150, 32).ToArgb(), mesh.VertexColors[4].ToArgb());
    }

    [Fact]
    public void VectorTracer()
    {
      Host h = Definition.Run("add v Vector Tracer", "set v.V 1,0,0;0,1,0;1,1,0", "set v.Sx 10 to 20", "solve");
      Point3d[] points = h.Output("v.P").Cast<Point3d>().ToArray();
      Assert.Equal(3, points.Length);
      Assert.All(points, p => Assert.InRange(p.X, 10, 20));
      h.Run("solve");
      // New points only when the intervals change, or the count of vectors.
      Assert.Equal(points, h.Output("v.P").Cast<Point3d>().ToArray());
      h.Run("set v.V 1,0,0;0,1,0");
      h.Run("solve");
      Assert.Equal(2, h.Output("v.P").Count);
    }

    [Fact]
    public void BitmapLayers()
    {
      Host h = Source();
      h.Run("add top Bitmap Recompose");
      h.Run("set top.R 100");
      h.Run("set top.G 100");
      h.Run("set top.B 100");
      h.Run("set top.A 255");
      h.Run("set top.Rx 1");
      h.Run("set top.Ry 1");
      h.Run("add f Bitmap Layers");
      h.Run("wire top.Bmp f.L1");
      h.Run("wire bmp.Bmp f.L2");
      h.Run("add parts Bitmap Decompose");
      h.Run("wire f.Bmp parts.Bmp");
      h.Run("solve");
      // The 1x1 top layer is scaled up to 3x2 and covers the base.
      Assert.Equal(new[] { 100, 100, 100, 100, 100, 100 }, Channel(h, "R"));
      h.Run("menu f.L1 Multiply");
      h.Run("solve");
      // Multiply gives base·top/255, rounded: 10·100/255 ≈ 3.9 gives 4, and 60·100/255 ≈ 23.5
      // gives 24.
      Assert.Equal(new[] { 4, 8, 12, 16, 20, 24 }, Channel(h, "R"));
      h.Run("menu f.L1 Normal");
      h.Run("menu f.L1 50");
      h.Run("solve");
      // At 50 the top layer is mixed half and half with the base: (100 + 10)/2 = 55.
      Assert.Equal(new[] { 55, 60, 65, 70, 75, 80 }, Channel(h, "R"));
      // A third input on top of the others.
      h.Run("insert f 0");
      h.Run("wire bmp.Bmp f.L1");
      h.Run("solve");
      // The new full-opacity top input is the source itself, so it covers both layers below.
      Assert.Equal(new[] { 10, 20, 30, 40, 50, 60 }, Channel(h, "R"));
    }

    [Fact]
    public void ConvolutionFilter()
    {
      Host h = Filter("Convolution Filter", "set f.M 0;1;0;0;0;0;0;0;0", "set f.Sf 2", "set f.Of 5");
      // The values fit each pixel's left neighbour, wrapping, times Sf plus Of: pixel (1,0) gets
      // 2·10 + 5 = 25, and pixel (0,0) takes 30 from the far end of its row, giving 65.
      Assert.Equal(new[] { 65, 25, 45, 125, 85, 105 }, Channel(h, "R"));
      h.Run("set f.M 1;2");
      h.Run("solve");
      // A matrix of any other size is reported in the component's printed messages.
      Assert.Contains("exactly 9 elements", string.Join(" ", h.Print("f")));
    }
  }
}
