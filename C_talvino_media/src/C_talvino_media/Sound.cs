using System;
using System.Collections.Generic;
using MediaDevices;

namespace C_talvino_media
{
    /// <summary>
    /// A sound held as 16-bit stereo frames at the playback rate.
    /// </summary>
    public class SoundSample
    {
        internal unsafe C_soundout_buffer* m_buffer;
        protected readonly double m_duration;

        internal unsafe SoundSample(double _durationsec)
        {
            m_duration = _durationsec;
            m_buffer = (C_soundout_buffer*)Module1.@new((ulong)sizeof(C_soundout_buffer));
            m_buffer->frames = (int)(_durationsec * SoundCapture.SampleRate);
            m_buffer->data = (short*)Module1.@new((ulong)(m_buffer->frames * 2 * sizeof(short)));
        }

        public double DurationSec
        {
            get { return m_duration; }
        }

        private short[] m_playing;

        public unsafe void Play(bool _loop)
        {
            m_playing = new short[m_buffer->frames * 2];
            for (int i = 0; i < m_playing.Length; i++) m_playing[i] = m_buffer->data[i];
            SoundPlayback.Play(m_playing, SoundCapture.SampleRate, _loop);
        }

        public void Stop()
        {
            SoundPlayback.Stop(m_playing);
        }

        internal unsafe void Free()
        {
            if (m_buffer == null) return;
            Module1.delete(m_buffer->data);
            Module1.delete(m_buffer);
            m_buffer = null;
        }
    }

    /// <summary>
    /// A sound made of sine tones: each frequency with its volume and phase (0..1 of a cycle).
    /// </summary>
    public class SoundSampleFreq : SoundSample
    {
        private readonly List<double[]> m_tones = new List<double[]>();

        internal SoundSampleFreq(double _durationsec) : base(_durationsec)
        {
        }

        public void SilenceAllFrequencies()
        {
            m_tones.Clear();
        }

        public void SetFreq(double _hz, double _volume, double _phase)
        {
            m_tones.Add(new[] { _hz, _volume, _phase });
        }

        /// <summary>
        /// Writes the sum of the tones into the sample, scaled down where it would pass -1..1.
        /// </summary>
        public unsafe void BuildSoundSample()
        {
            int frames = m_buffer->frames;
            double[] sum = new double[frames];
            double peak = 1;
            for (int i = 0; i < frames; i++)
            {
                double t = (double)i / SoundCapture.SampleRate;
                foreach (double[] tone in m_tones) sum[i] += tone[1] * Math.Sin(2 * Math.PI * (tone[0] * t + tone[2]));
                peak = Math.Max(peak, Math.Abs(sum[i]));
            }
            for (int i = 0; i < frames; i++) Module1.SetSample(m_buffer, i, sum[i] / peak, sum[i] / peak);
        }
    }
}

namespace C_talvino_media.MediaIO
{
    /// <summary>
    /// The default capture device: the last second of both channels, and its spectrum.
    /// </summary>
    public static class SoundIn
    {
        private const int FftSize = 32768;
        private static SoundCapture s_device;
        private static readonly CFFT s_fft = new CFFT();
        private static double[] s_spectrum = new double[FftSize / 2];

        public static List<double> WaveLeft = new List<double>();
        public static List<double> WaveRight = new List<double>();

        public static bool Listening
        {
            get { return s_device != null; }
        }

        public static double PeakFrequencyHz { get; private set; }
        public static double PeakNote { get; private set; }

        /// <summary>
        /// Opens the device; the buffers then hold one second of silence until sound comes in.
        /// </summary>
        public static void Start()
        {
            s_device = SoundCapture.Open();
            WaveLeft = new List<double>(new double[SoundCapture.SampleRate]);
            WaveRight = new List<double>(new double[SoundCapture.SampleRate]);
        }

        public static void Stop()
        {
            s_device = null;
        }

        /// <summary>
        /// Takes the latest second into WaveLeft and WaveRight, and the magnitude spectrum of the
        /// newest FftSize frames (mono, Hann window, in amplitude units) with its peak.
        /// </summary>
        public static void GetLatestSample()
        {
            if (s_device == null) return;
            double[] left = new double[SoundCapture.SampleRate], right = new double[SoundCapture.SampleRate];
            s_device.Latest(left, right);
            WaveLeft = new List<double>(left);
            WaveRight = new List<double>(right);

            double[] re = new double[FftSize], im = new double[FftSize];
            for (int i = 0; i < FftSize; i++)
            {
                int k = left.Length - FftSize + i;
                re[i] = (left[k] + right[k]) * 0.5 * (0.5 - 0.5 * Math.Cos(2 * Math.PI * i / (FftSize - 1)));
            }
            if (s_fft.m_bsize != FftSize) s_fft.Init(FftSize);
            s_fft.Forward(re, im);
            int peak = 1;
            for (int k = 0; k < FftSize / 2; k++)
            {
                s_spectrum[k] = 4 * Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / FftSize;
                if (k > 0 && s_spectrum[k] > s_spectrum[peak]) peak = k;
            }
            PeakFrequencyHz = (double)peak * SoundCapture.SampleRate / FftSize;
            PeakNote = 13 + 12 * Math.Log(PeakFrequencyHz / 55) * Module1.reciprocalLn2First;
        }

        /// <summary>
        /// The mean magnitude of the spectrum between two notes (note 13 is 55 Hz); 0 where no
        /// frequency of the spectrum falls in the band.
        /// </summary>
        public static unsafe double NoteBandVolume(double _notefrom, double _noteto)
        {
            double hz = (double)SoundCapture.SampleRate / FftSize;
            int k0 = (int)Math.Ceiling(Module1.NoteToFrequency(null, _notefrom) / hz);
            int k1 = (int)Math.Ceiling(Module1.NoteToFrequency(null, _noteto) / hz);
            double sum = 0;
            int count = 0;
            for (int k = k0; k < k1 && k < FftSize / 2; k++, count++) sum += s_spectrum[k];
            return count == 0 ? 0 : sum / count;
        }
    }

    /// <summary>
    /// The default playback device's samples.
    /// </summary>
    public static class SoundOut
    {
        /// <summary>
        /// A silent sample of the given length, ready for its tones.
        /// </summary>
        public static SoundSample AddEmptyFreqSample(double _durationsec, double _periodsec)
        {
            return new SoundSampleFreq(_durationsec);
        }

        public static void DeleteSample(SoundSample _sample)
        {
            _sample.Stop();
            _sample.Free();
        }
    }
}
