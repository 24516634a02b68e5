/*
 * Plays a sound built from a list of frequencies through the media library's sound output. One
 * frequency sample is kept for the component's lifetime. Each solve clamps the duration, replaces
 * the sample if its duration changed, clears its frequencies and adds each input frequency at the
 * given volume. It then rebuilds the sample and plays it, passing Repeat on. The component has no
 * outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Drawing;

using Firefly_Bridge;

using C_talvino_media;
using MediaIO = C_talvino_media.MediaIO;


namespace Firefly_X
{
    public class Tone_Generator : GH_Component
    {
        /// <summary>
        /// Kept between solves so the same sample can be stopped, rebuilt or deleted. It is null
        /// until the first solve with valid inputs.
        /// </summary>
        private SoundSampleFreq snd;
        public Tone_Generator()
            : base("Tone Generator", "Tones",
                "Create tones based on incoming frequencies",
                "Firefly", "Audio")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Audio Frequency", "F", "Audio Frequency for the Tone. Note: Typical frequency ranges vary from 27.5 Hz to 4100.0 Hz.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Volume", "V", "Volume", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Duration", "D", "Duration to play tones in seconds", GH_ParamAccess.item, 0.1);
            pManager.AddBooleanParameter("Repeat", "R", "Repeat", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> freq = new List<double>();
            double volume = 0.0;
            double duration = 0.0;
            bool repeat = false;

            if (DA.GetDataList(0, freq) &&
                DA.GetData(1, ref volume) &&
                DA.GetData(2, ref duration) &&
                DA.GetData(3, ref repeat)
                )
            {
                // Duration is held between 0.01 and 10 seconds. Example: 0 becomes 0.01, and 30
                // becomes 10.
                if (duration < 0.01)
                    duration = 0.01;
                else if (duration > 10.0)
                    duration = 10.0;

                if (snd == null)
                    snd = (SoundSampleFreq)C_talvino_media.MediaIO.SoundOut.AddEmptyFreqSample(duration, duration);
                else if (Math.Abs(snd.DurationSec - duration) > 0.001)
                {
                    MediaIO.SoundOut.DeleteSample(snd);
                    snd = (SoundSampleFreq)C_talvino_media.MediaIO.SoundOut.AddEmptyFreqSample(duration, duration);
                }

                // With Repeat off, the sample is stopped before it is rebuilt.
                if (!repeat)
                    snd.Stop();

                // Clearing first means frequencies removed from the list stop sounding.
                snd.SilenceAllFrequencies();
                for (int i = 0; i < freq.Count; i++)
                {
                    // Frequencies below 27.5 Hz are raised to 27.5. There is no upper limit.
                    if (freq[i] < 27.5)
                        freq[i] = 27.5;

                    // The third argument is a value in [0, 1) drawn from a new Random for each
                    // frequency.
                    Random r = new Random();
                    snd.SetFreq(freq[i], volume, r.NextDouble());
                }

                snd.BuildSoundSample();
                // Play comes after BuildSoundSample, so the frequencies just set are the ones
                // played; repeat is passed straight through.
                snd.Play(repeat);

            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{7580cce1-bebc-42be-8cfc-fdc7cfaaaaf7}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.Icon_GenerateTone5; }
        }

    }
}
