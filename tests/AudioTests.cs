using System;
using System.IO;
using System.Linq;
using System.Threading;
using C_talvino_media.MediaIO;
using Example;
using MediaDevices;
using Xunit;

namespace Tests
{
  public class AudioTests
  {
    /// <summary>A one-second stereo WAV of f(frame) for the capture stand-in to play.</summary>
    private static string Input(Func<int, double> left, Func<int, double> right)
    {
      string file = Path.GetTempFileName();
      short[] frames = new short[2 * MediaDevices.SoundCapture.SampleRate];
      for (int i = 0; i < MediaDevices.SoundCapture.SampleRate; i++)
      {
        frames[2 * i] = (short)(left(i) * 32767);
        frames[2 * i + 1] = (short)(right(i) * 32767);
      }
      Wav.Write(file, frames, MediaDevices.SoundCapture.SampleRate);
      Environment.SetEnvironmentVariable("FIREFLY_SOUND_IN", file);
      SoundIn.Stop();
      return file;
    }

    private static Func<int, double> Sine(double hz)
    {
      return i => 0.5 * Math.Sin(2 * Math.PI * hz * i / MediaDevices.SoundCapture.SampleRate);
    }

    [Fact]
    public void SoundCapture()
    {
      Input(i => 0.5, i => -0.25);
      Host h = Definition.Run("add cap Sound Capture", "solve");
      Thread.Sleep(150);
      h.Run("solve 1 1");
      // The last tenth of the one-second buffer.
      Assert.Equal(4410, h.Output("cap.L").Count);
      Assert.All(h.Output("cap.R").Cast<double>(), v => Assert.Equal(-0.25, v, 3));
      Assert.InRange((double)h.Output("cap.V")[0], 3300, 3310);
      h.Run("set cap.S false");
      h.Run("solve");
      Assert.False(SoundIn.Listening);
      Assert.Empty(h.Output("cap.L"));
    }

    [Fact]
    public void FrequencySpectrum()
    {
      Input(Sine(440), Sine(440));
      Host h = Definition.Run("add spec Frequency Spectrum", "solve");
      Thread.Sleep(800);
      Assert.True(h.Document.RunScheduledSolution());
      Assert.InRange((double)h.Output("spec.F")[0], 438, 442);
      Assert.InRange((double)h.Output("spec.N")[0], 48.9, 49.1);
      double[] bands = h.Output("spec.V").Cast<double>().ToArray();
      // Band i - 2 spans notes i - 0.5 to i + 0.5; note 49 is 440 Hz.
      Assert.Equal(198, bands.Length);
      Assert.Equal(49 - 2, Array.IndexOf(bands, bands.Max()));
      h.Run("render " + Path.GetTempFileName() + ".png");
      // Deleting it stops the sound capture.
      h.Document.RemoveObject(h["spec"], false);
      Assert.False(SoundIn.Listening);
    }

    [Fact]
    public void ToneGenerator()
    {
      string output = Path.GetTempFileName();
      Environment.SetEnvironmentVariable("FIREFLY_SOUND_OUT", output);
      Definition.Run("add tone Tone Generator", "set tone.F 440;660", "set tone.V 1", "set tone.D 1", "solve");
      // Two tones at full volume are scaled into range, not wrapped around.
      short[] left, right;
      Wav.Read(output, out left, out right);
      Assert.Equal(44100, left.Length);
      Assert.InRange(left.Max(s => Math.Abs((int)s)), 31000, 32767);
      Assert.True(left.Zip(left.Skip(1), (a, b) => Math.Abs(a - b)).Max() < 8000);
      // Listen to what was played: the two tones stand out, the note between them does not.
      Environment.SetEnvironmentVariable("FIREFLY_SOUND_IN", output);
      SoundIn.Stop();
      SoundIn.Start();
      Thread.Sleep(800);
      SoundIn.GetLatestSample();
      double between = SoundIn.NoteBandVolume(51.5, 52.5);
      Assert.True(SoundIn.NoteBandVolume(48.5, 49.5) > 10 * between);
      Assert.True(SoundIn.NoteBandVolume(55.5, 56.5) > 10 * between);
      // With Repeat, a 0.1 s tone plays over and over until Repeat turns off, then once more.
      Environment.SetEnvironmentVariable("FIREFLY_SOUND_OUT", output = Path.GetTempFileName());
      Host h = Definition.Run("add tone Tone Generator", "set tone.F 440", "set tone.D 0.1", "set tone.R true", "solve");
      Thread.Sleep(500);
      h.Run("set tone.R false");
      h.Run("solve");
      Wav.Read(output, out left, out right);
      Assert.True(left.Length >= 6 * 4410);
    }

    [Fact]
    public void WaveformGenerator()
    {
      // A 1000 Hz sawtooth at 22500 samples a second, starting a quarter period in.
      Host h = Definition.Run("add w Waveform Generator", "set w.D 0.002", "set w.F 1000", "set w.P 0.25", "set w.A 2", "solve");
      Assert.Equal(45, h.Output("w.W").Count);
      Assert.Equal(new[] { 0.5, 0.589, 0.678 }, h.Output("w.W").Take(3).Select(v => Math.Round((double)v, 3)));
    }
  }
}
