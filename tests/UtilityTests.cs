using System;
using System.Linq;
using System.Threading;
using Example;
using Xunit;

namespace Tests
{
  public class UtilityTests
  {
    private static object Out(Host h, string output)
    {
      return h.Output(output).Single();
    }

    [Fact]
    public void Bang()
    {
      Host h = Definition.Run("add b Bang", "solve", "set b.B true", "solve");
      Assert.Equal(new object[] { true, false }, new[] { Out(h, "b.T"), Out(h, "b.F") });
      // Momentary: the next solution with the input still true gives false again.
      h.Run("solve 1 1");
      Assert.Equal(false, Out(h, "b.T"));
      h.Run("set b.B false");
      h.Run("solve");
      Assert.Equal(new object[] { false, true }, new[] { Out(h, "b.T"), Out(h, "b.F") });
    }

    [Fact]
    public void StopWatch()
    {
      Host h = Definition.Run("add w Stop Watch", "set w.S true", "solve");
      Thread.Sleep(100);
      h.Run("set w.S false");
      h.Run("solve");
      int first = (int)Out(h, "w.T");
      Assert.InRange(first, 95, 1000);
      // A second run adds to the first.
      h.Run("set w.S true");
      h.Run("solve");
      Thread.Sleep(100);
      h.Run("set w.S false");
      h.Run("solve");
      Assert.InRange((int)Out(h, "w.T"), first + 95, first + 1000);
      h.Run("set w.R true");
      h.Run("solve");
      Assert.Equal(0, Out(h, "w.T"));
    }

    [Fact]
    public void FrameRate()
    {
      Host h = Definition.Run("add fr Frame Rate", "solve 4 50");
      Assert.InRange((int)Out(h, "fr.T"), 45, 500);
      Assert.InRange((int)Out(h, "fr.Hz"), 1, 30);
    }

    [Fact]
    public void FrameRateObsolete()
    {
      Host h = Definition.Run("add fr FrameRate_OBSOLETE", "set fr.D 1");
      // Every interval, the first from when the component was made, takes 50 ms or more: at most
      // 20 a second.
      Thread.Sleep(50);
      h.Run("solve 3 50");
      Assert.InRange((double)Out(h, "fr.T"), 45, 500);
      Assert.InRange((int)Out(h, "fr.FPS"), 1, 20);
    }

    [Fact]
    public void StateDetection()
    {
      Host h = Definition.Run("add s State Detection", "set s.V 1", "solve");
      Assert.Equal(new object[] { 0, 1 }, new[] { Out(h, "s.S"), Out(h, "s.C") });
      h.Run("set s.V 0");
      h.Run("solve");
      h.Run("set s.V 1");
      h.Run("solve");
      // The second rise to 1 reaches M = 2: state 1 and the count starts over.
      Assert.Equal(new object[] { 1, 0 }, new[] { Out(h, "s.S"), Out(h, "s.C") });
    }

    [Fact]
    public void TemporalSmoothing()
    {
      Host h = Definition.Run("add s Smoothing Temporal", "set s.V 10", "set s.F 0.5", "solve");
      Assert.Equal(5.0, Out(h, "s.S"));
      h.Run("solve 2 1");
      Assert.Equal(8.75, Out(h, "s.S"));
    }

    [Fact]
    public void AndFlipFlop()
    {
      Host h = Definition.Run("add f AND Flip Flop", "set f.S true", "solve");
      Assert.Equal(new object[] { false, true }, new[] { Out(h, "f.O"), Out(h, "f.I") });
      h.Run("set f.R true");
      h.Run("solve");
      Assert.Equal(new object[] { true, false }, new[] { Out(h, "f.O"), Out(h, "f.I") });
      h.Run("solve 1 1");
      Assert.Equal(false, Out(h, "f.O"));
    }

    [Fact]
    public void IsKeyPressed()
    {
      Host h = Definition.Run("key A up", "add k Is Key Pressed", "set k.K a", "solve");
      Assert.Equal(false, Out(h, "k.R"));
      h.Run("key A down");
      h.Run("solve 1 1");
      Assert.Equal(true, Out(h, "k.R"));
      h.Run("key Escape down");
      h.Run("set k.K ESC");
      h.Run("solve");
      Assert.Equal(true, Out(h, "k.R"));
      h.Run("key A up");
      h.Run("key Escape up");
    }

    [Fact]
    public void IsGeometrySelected()
    {
      Host h = Definition.Run("point p1 0,0,0 selected");
      Guid p2 = h.Point("p2", "1,2,3", false);
      h.Run("add sel Is Geometry Selected");
      h.Run("set sel.ID $p1;$p2");
      h.Run("solve");
      Assert.Equal(new object[] { true, false }, h.Output("sel.R"));
      Rhino.RhinoDoc.ActiveDoc.Objects.Find(p2).Selected = true;
      h.Run("solve 1 1");
      Assert.Equal(new object[] { true, true }, h.Output("sel.R"));
      // An id missing from the document is not selected; the others keep their results.
      h.Run("set sel.ID $p1;" + Guid.NewGuid() + ";$p2");
      h.Run("solve");
      Assert.Equal(new object[] { true, false, true }, h.Output("sel.R"));
    }

    [Fact]
    public void Pid()
    {
      // Set point 50 above the value 40 on 0..100: the first output is the proportional step, 51.
      Host h = Definition.Run("add pid PID", "solve");
      Assert.Equal(51, (double)Out(h, "pid.O"), 6);
      // A tenth of a second later the integral adds its part (0.1 x 0.2 x 0.1, 0.1 or more).
      Thread.Sleep(100);
      h.Run("solve 1 1");
      Assert.InRange((double)Out(h, "pid.O"), 51.1, 53);
    }

    [Fact]
    public void SignalGenerator()
    {
      Host h = Definition.Run("add sig Signal Generator", "set sig.T 1000", "set sig.A 10 to 20", "solve");
      // A sine starts at the middle of the range.
      Assert.InRange((double)Out(h, "sig.O"), 15, 15.5);
      h.Run("menu sig Square");
      h.Run("solve 1 1");
      Assert.Equal(20.0, Out(h, "sig.O"));
      // It re-solves itself: after about half the period a sawtooth is halfway up.
      h.Run("menu sig Sawtooth");
      Thread.Sleep(500);
      Assert.True(h.Document.RunScheduledSolution());
      Assert.InRange((double)Out(h, "sig.O"), 14.5, 20);
      h.Run("menu sig Slow (1s)");
      Thread.Sleep(10);
      Assert.True(h.Document.RunScheduledSolution());
      Assert.InRange((h.Document.ScheduledTime - DateTime.Now).TotalMilliseconds, 800, 900);
      // Solved twice while stopped, it resumes inside the range.
      foreach (string line in new[] { "set sig.S false", "solve", "solve 1 50", "set sig.S true", "solve" }) h.Run(line);
      Assert.InRange((double)Out(h, "sig.O"), 10, 20);
      h.Run("render " + System.IO.Path.GetTempFileName() + ".png");
    }
  }
}
