using System.Linq;
using Example;
using Xunit;

namespace Tests
{
  public class VisionTests
  {
    /// <summary>A 2x2 bitmap from channel lists, in the order y*Rx+x with y = 0 the bottom row.</summary>
    private static Host Bitmap(string r, string g, string b, string a = "255;255;255;255")
    {
      return Definition.Run("add bmp Bitmap Recompose", "set bmp.R " + r, "set bmp.G " + g, "set bmp.B " + b,
        "set bmp.A " + a, "set bmp.Rx 2", "set bmp.Ry 2");
    }

    [Fact]
    public void GammaCorrection()
    {
      Host h = Bitmap("0;64;128;255", "0;64;128;255", "0;64;128;255");
      h.Run("add gamma Gamma Correction");
      h.Run("set gamma.G 2");
      h.Run("wire bmp.Bmp gamma.Bmp");
      h.Run("add parts Bitmap Decompose");
      h.Run("wire gamma.Bmp parts.Bmp");
      h.Run("solve");
      Assert.Equal(new object[] { 0, 128, 181, 255 }, h.Output("parts.R").ToArray());
      Assert.Equal(new object[] { 2 }, h.Output("parts.Rx").ToArray());
    }
  }
}
