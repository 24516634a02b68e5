using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Example;
using Firefly_X;
using GH_IO.Serialization;
using Xunit;

namespace Tests
{
  /// <summary>The board stand-in on one end of a pseudo-terminal pair; COMn names the other end.</summary>
  public sealed class Board : IDisposable
  {
    private readonly Process m_socat, m_board;
    public readonly string Folder = Definition.Folder();

    public Board(int port)
    {
      m_socat = Process.Start("socat", "pty,raw,echo=0,link=" + Folder + "/host pty,raw,echo=0,link=" + Folder + "/board");
      for (int i = 0; i < 100 && !File.Exists(Folder + "/board"); i++) Thread.Sleep(50);
      m_board = Process.Start("python3", Definition.Root("stubs", "Board", "board.py") + " " + Folder + "/board --flash " + Folder + "/flash.bin");
      Environment.SetEnvironmentVariable("FIREFLY_COM" + port, Folder + "/host");
      Thread.Sleep(300);
    }

    public void Dispose()
    {
      m_board.Kill();
      m_socat.Kill();
    }
  }

  public class HardwareTests
  {
    /// <summary>The bytes of an Intel hex file's data records.</summary>
    private static byte[] Hex(string file)
    {
      return File.ReadAllLines(file).Where(l => l.Substring(7, 2) == "00")
        .SelectMany(l => Enumerable.Range(0, Convert.ToInt32(l.Substring(1, 2), 16)).Select(i => Convert.ToByte(l.Substring(9 + 2 * i, 2), 16))).ToArray();
    }

    [Fact]
    public void UploadToIOBoard()
    {
      using (Board board = new Board(8))
      {
        Environment.SetEnvironmentVariable("AVR32_HOME", "/usr");
        Environment.SetEnvironmentVariable("PATH", Definition.Root("stubs", "Arduino") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Host h = Definition.Run("add w Uno Write", "add t Boolean Toggle", "set t true", "wire t w.DPin13", "add s Number Slider",
          "set s 90", "wire s w.DPin10~", "menu w.DPin10~ Servo", "add cg Code Generator", "wire w.Out cg.Input",
          "set cg.Path " + board.Folder + "/blink.ino", "add up Upload To I/O Board", "set up.Path " + board.Folder + "/blink/blink.ino",
          "set up.Port 8", "solve", "dialog OK", "click up 52 77");
        Assert.True(((ArduinoBake)h["up"]).procthread.Join(120000));
        // The hex built from the sketch is what the board now holds.
        byte[] hex = Hex(board.Folder + "/blink/blink.hex");
        Assert.Equal(hex, File.ReadAllBytes(board.Folder + "/flash.bin").Take(hex.Length));
        // A sketch of one's own that uses delay() and Serial builds and uploads too, from a folder
        // of another name: it is built in a folder of its own name.
        File.WriteAllText(board.Folder + "/tick.ino", "void setup() { Serial.begin(9600); }\nvoid loop() { Serial.println(millis()); delay(500); }\n");
        foreach (string line in new[] { "set up.Path " + board.Folder + "/tick.ino", "solve", "dialog OK", "click up 52 77" }) h.Run(line);
        Assert.True(((ArduinoBake)h["up"]).procthread.Join(120000));
        hex = Hex(board.Folder + "/tick/tick.hex");
        Assert.Equal(hex, File.ReadAllBytes(board.Folder + "/flash.bin").Take(hex.Length));
        // Without make on the path, the upload says so.
        string path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", "/usr/bin:/bin");
        foreach (string line in new[] { "solve", "dialog OK", "click up 52 77" }) h.Run(line);
        Assert.True(((ArduinoBake)h["up"]).procthread.Join(120000));
        Environment.SetEnvironmentVariable("PATH", path);
        Assert.Contains(h.Print("up"), l => l.StartsWith("up Error:"));
        // The Board menu picks the microcontroller the next upload is built for.
        h.Run("menu up.Board Mega2560");
        Assert.Equal("atmega2560", ((ArduinoBake)h["up"]).FFMCU);
      }
    }

    [Fact]
    public void QuadStepperStream()
    {
      using (new Board(3))
      {
        Host h = Definition.Run("add q Quad Stepper Motor Stream", "set q.M1 100;200", "set q.M2 50", "set q.M3 0", "set q.M4 0",
          "set q.Port 3", "solve");
        Assert.Equal(new object[] { "100,50,0,0,1000,100,1,0" }, h.Output("q.Out"));
        Assert.Equal(new object[] { "Now writing values to the Arduino board." }, h.Output("q.Msg"));
        // When the board reports motors 1 and 2 done, motor 1 moves on to its next step.
        Definition.Until(h, () => (string)h.Output("q.Out")[0] == "200,50,0,0,1000,100,1,0", 100);
        Assert.Equal(new object[] { "200,50,0,0,1000,100,1,0" }, h.Output("q.Out"));
        // A garbled report moves no motor, and the stream goes on.
        Firefly.Module1.GetAPort("COM3").SharedStoredValue = "1x";
        h.Run("solve 1 1");
        Assert.Single(h.Output("q.Out"));
      }
    }

    [Fact]
    public void QuadStepperSetupObsolete()
    {
      Host h = Definition.Run("add q QuadStepper_Setup_OBSOLETE", "set q.M1 1600", "solve");
      Assert.Equal(new object[] { "1600,0,0,0,1000,100,1,0" }, h.Output("q.S"));
    }

    /// <summary>The component saved, and read back in a new document, as a saved file is opened.</summary>
    private static Host Reopened(Host h, string name, string component)
    {
      GH_LooseChunk chunk = new GH_LooseChunk(name);
      h[name].Write(chunk);
      Host again = Definition.Run("add " + name + " " + component);
      again[name].Read(chunk);
      return again;
    }

    [Fact]
    public void QuadStepperAngleSetupObsolete()
    {
      // Unwired inputs use their defaults.
      Host h = Definition.Run("add q QuadStepper_AngleSetup_OBSOLETE", "solve");
      Assert.Equal(new object[] { "0,0,0,0,1000,100,1,0" }, h.Output("q.S"));
      h.Run("menu q 2");
      h.Run("set q.N1 1600");
      h.Run("set q.N2 -200");
      h.Run("solve");
      Assert.Equal(new object[] { "1600,-200,0,0,1000,100,1,0" }, h.Output("q.S"));
      // Saved with two motors, it reads back with two.
      Host again = Reopened(h, "q", "QuadStepper_AngleSetup_OBSOLETE");
      again.Run("set q.N2 -200");
      again.Run("solve");
      Assert.Equal(new object[] { "0,-200,0,0,1000,100,1,0" }, again.Output("q.S"));
    }

    [Fact]
    public void StepperAngleSetup()
    {
      Host h = Definition.Run("add s Stepper Angle Setup", "set s.D 90", "solve");
      Assert.Equal(new object[] { "1,400" }, h.Output("s.S"));
      h.Run("menu s Steps");
      // The change since the last value (90), unscaled.
      h.Run("set s.N 1290");
      h.Run("solve");
      Assert.Equal(new object[] { "1,1200" }, h.Output("s.S"));
      // Saved in Steps mode, it reads back in Steps mode.
      Host again = Reopened(h, "s", "Stepper Angle Setup");
      again.Run("set s.D 1600");
      again.Run("solve");
      Assert.Equal(new object[] { "1,1600" }, again.Output("s.S"));
      // The Input bar under the component is drawn over its body, and opens the same choices.
      string file = Path.Combine(Definition.Folder(), "stepper.png");
      again.Run("render " + file);
      RectangleF bounds = again["s"].Attributes.Bounds;
      using (Bitmap picture = new Bitmap(file)) Assert.True(picture.GetPixel((int)bounds.X + 8, (int)bounds.Bottom - 8).R < 64);
      again.Run("click s 10 " + (again["s"].Attributes.Bounds.Height - 5));
    }

    [Fact]
    public void ConvertDegreesToSteps()
    {
      Host h = Definition.Run("add d Convert Degrees To Steps", "set d.D 90;-45", "solve");
      Assert.Equal(new object[] { 400, -200 }, h.Output("d.S"));
      h.Run("set d.M 3");
      h.Run("solve");
      Assert.Empty(h.Output("d.S"));
    }
  }
}
