using System.Linq;
using System.Threading;
using C_talvino_media;
using Example;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
  public class MediaTests
  {
    // example/clip.gif: 4x3, two frames 100 ms apart; red columns 0-1 then 0-2, the rest blue.
    private static Host Player(params string[] lines)
    {
      Host h = Definition.Run("add vp Video Player", "set vp.P " + Definition.Example("clip.gif"),
        "add parts Bitmap Decompose", "wire vp.B parts.Bmp");
      foreach (string line in lines) h.Run(line);
      h.Run("solve");
      return h;
    }

    private static object[] BottomRowRed(Host h)
    {
      return h.Output("parts.R").Take(4).ToArray();
    }

    [Fact]
    public void VideoPlayer()
    {
      Host h = Player("menu vp Full Resolution");
      Assert.Equal(new object[] { 4 }, h.Output("parts.Rx"));
      Assert.Equal(new object[] { 255, 255, 0, 0 }, BottomRowRed(h));
      // It re-solves itself on the document's schedule and shows the next frame.
      Thread.Sleep(120);
      Assert.True(h.Document.RunScheduledSolution());
      Assert.Equal(new object[] { 255, 255, 255, 0 }, BottomRowRed(h));
      // Pause (the button at the picture's bottom right) stops the schedule; Rewind starts over.
      h.Run("click vp 215 155");
      Thread.Sleep(10);
      h.Document.RunScheduledSolution();
      Assert.False(h.Document.RunScheduledSolution());
      h.Run("click vp 190 155");
      Assert.Equal(new object[] { 255, 255, 0, 0 }, BottomRowRed(h));
      // Each frame shows for its own time: tests/data/delays.gif is red, green and blue for 100, 500
      // and 100 ms.
      h = Definition.Run("add vp Video Player", "set vp.P " + Definition.Root("tests", "data", "delays.gif"),
        "add parts Bitmap Decompose", "wire vp.B parts.Bmp", "solve");
      Thread.Sleep(250);
      h.Run("solve 1 1");
      Assert.Equal(255, h.Output("parts.G")[0]);
    }

    [Fact]
    public void VideoPlayerResolutionMenu()
    {
      Host h = Player("menu vp 80px x 60px");
      Assert.Equal(new object[] { 80 }, h.Output("parts.Rx"));
      Assert.Equal(new object[] { 60 }, h.Output("parts.Ry"));
      // Clicking Pause before any file is loaded does nothing harmful.
      Host empty = Definition.Run("add vp Video Player", "click vp 215 155");
      Assert.True(((Firefly_X.Video_Input)empty["vp"]).Paused);
    }

    [Fact]
    public void LoadVideoFile()
    {
      VideoIN.TheVideoIN.Stop();
      Host h = Definition.Run("add load Load Video File", "set load.P " + Definition.Example("clip.gif"), "solve");
      Assert.False(VideoIN.TheVideoIN.IsVideoCapturing);
      foreach (string line in new[] { "set load.S true", "add parts Bitmap Decompose", "wire load.Bmp parts.Bmp", "solve" }) h.Run(line);
      Assert.True(VideoIN.TheVideoIN.IsVideoCapturing);
      Assert.Equal(4, VideoIN.TheVideoIN.RawResX);
      Assert.Equal(new object[] { 255, 255, 0, 0 }, BottomRowRed(h));
      // A timer's next solve shows the next frame, without starting the clip over.
      Thread.Sleep(120);
      h.Run("solve 1 1");
      Assert.Equal(new object[] { 255, 255, 255, 0 }, BottomRowRed(h));
    }

    [Fact]
    public void VideoAveragesMotion()
    {
      Host h = Player("menu vp Full Resolution", "add avg Video Averages", "wire vp.B avg.Bmp");
      Assert.Equal(new Vector3d(0, 0, 0), (Vector3d)h.Output("avg.V")[0]);
      Thread.Sleep(120);
      h.Document.RunScheduledSolution();
      // The red area grows to the right: motion to the right, centred on the column that changed.
      Vector3d motion = (Vector3d)h.Output("avg.V")[0];
      Assert.True(motion.X > 0);
      Point3d centre = (Point3d)h.Output("avg.M")[0];
      Assert.True(centre.X > 0);
    }
  }
}
