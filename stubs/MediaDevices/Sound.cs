// Stand-in for the default sound devices behind the media library. Capture plays the 16-bit PCM
// WAV file that the setting FIREFLY_SOUND_IN names, looping, as if it came in live (silence when
// unset); playback writes what is heard to the WAV file that FIREFLY_SOUND_OUT names.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MediaDevices
{
  public class SoundCapture
  {
    /// <summary>The device's rate, in frames a second.</summary>
    public const int SampleRate = 44100;

    private readonly Stopwatch m_clock = Stopwatch.StartNew();
    private readonly short[] m_left, m_right;
    private readonly int m_fileRate;

    private SoundCapture(short[] left, short[] right, int fileRate)
    {
      m_left = left;
      m_right = right;
      m_fileRate = fileRate;
    }

    /// <summary>Opens the default capture device.</summary>
    public static SoundCapture Open()
    {
      string path = Environment.GetEnvironmentVariable("FIREFLY_SOUND_IN");
      if (string.IsNullOrEmpty(path)) return new SoundCapture(new short[0], new short[0], SampleRate);
      short[] left, right;
      int rate = Wav.Read(path, out left, out right);
      return new SoundCapture(left, right, rate);
    }

    /// <summary>
    /// Fills the buffers (-1..1) with the last frames captured up to now; frames from before the
    /// device opened are silence.
    /// </summary>
    public void Latest(double[] left, double[] right)
    {
      long now = m_clock.ElapsedTicks * SampleRate / Stopwatch.Frequency;
      for (int i = 0; i < left.Length; i++)
      {
        long frame = now - left.Length + i;
        left[i] = right[i] = 0;
        if (frame < 0 || m_left.Length == 0) continue;
        long k = frame * m_fileRate / SampleRate % m_left.Length;
        left[i] = m_left[k] / 32768.0;
        right[i] = m_right[k] / 32768.0;
      }
    }
  }

  /// <summary>
  /// The playback device, one sound at a time: a sound plays until it ends, is stopped or another
  /// is played; a looping one starts over until it is stopped. The file holds what was heard since
  /// the setting last changed, and all of the sound playing now (one pass of a looping one).
  /// </summary>
  public static class SoundPlayback
  {
    private static readonly List<short> s_heard = new List<short>();
    private static string s_path;
    private static short[] s_frames;
    private static int s_rate;
    private static bool s_loop;
    private static Stopwatch s_clock;

    /// <summary>Plays interleaved 16-bit stereo frames at the given rate.</summary>
    public static void Play(short[] frames, int sampleRate, bool loop)
    {
      if (s_frames != null) Stop(s_frames);
      s_frames = frames;
      s_rate = sampleRate;
      s_loop = loop;
      s_clock = Stopwatch.StartNew();
      Write(s_heard.Concat(frames));
    }

    /// <summary>Stops these frames, if they are playing.</summary>
    public static void Stop(short[] frames)
    {
      if (frames == null || frames != s_frames) return;
      long heard = s_clock.ElapsedTicks * s_rate / Stopwatch.Frequency * 2;
      if (!s_loop) heard = Math.Min(heard, frames.Length);
      for (long i = 0; i < heard; i++) s_heard.Add(frames[i % frames.Length]);
      s_frames = null;
      Write(s_heard);
    }

    private static void Write(IEnumerable<short> frames)
    {
      string path = Environment.GetEnvironmentVariable("FIREFLY_SOUND_OUT");
      if (path != s_path)
      {
        s_path = path;
        s_heard.Clear();
      }
      if (!string.IsNullOrEmpty(path)) Wav.Write(path, frames.ToArray(), s_rate);
    }
  }

  public static class Wav
  {
    /// <summary>Reads a 16-bit PCM file (mono or stereo); returns its rate.</summary>
    public static int Read(string path, out short[] left, out short[] right)
    {
      using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
      {
        r.ReadBytes(12);
        int channels = 1, rate = SoundCapture.SampleRate;
        while (true)
        {
          string id = new string(r.ReadChars(4));
          int size = r.ReadInt32();
          if (id == "fmt ")
          {
            r.ReadInt16();
            channels = r.ReadInt16();
            rate = r.ReadInt32();
            r.ReadBytes(size - 8);
          }
          else if (id == "data")
          {
            int frames = size / 2 / channels;
            left = new short[frames];
            right = new short[frames];
            for (int i = 0; i < frames; i++)
            {
              left[i] = r.ReadInt16();
              right[i] = channels > 1 ? r.ReadInt16() : left[i];
              for (int c = 2; c < channels; c++) r.ReadInt16();
            }
            return rate;
          }
          else r.ReadBytes(size);
        }
      }
    }

    /// <summary>Writes interleaved 16-bit stereo frames.</summary>
    public static void Write(string path, short[] frames, int sampleRate)
    {
      using (BinaryWriter w = new BinaryWriter(File.Create(path)))
      {
        w.Write("RIFF".ToCharArray());
        w.Write(36 + frames.Length * 2);
        w.Write("WAVEfmt ".ToCharArray());
        w.Write(16);
        w.Write((short)1);
        w.Write((short)2);
        w.Write(sampleRate);
        w.Write(sampleRate * 4);
        w.Write((short)4);
        w.Write((short)16);
        w.Write("data".ToCharArray());
        w.Write(frames.Length * 2);
        foreach (short s in frames) w.Write(s);
      }
    }
  }
}
