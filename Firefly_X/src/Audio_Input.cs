/*
 * Grasshopper component that reads the most recent stretch of the shared SoundIn capture buffers
 * and outputs the left and right samples plus a summed volume. The S input starts capture when
 * true and stops it when false. T picks what fraction of the buffer to output, as the buffer
 * length times T.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using C_talvino_media.MediaIO;
using System.Drawing;

namespace Firefly_X
{
    public class Audio_Input : GH_Component
    {
        public override Guid ComponentGuid
        {
            get { return new Guid("{ba9669ee-70bc-4c71-a87b-b4f0afa4fa11}"); }
        }

        #region Constructors

        public Audio_Input() : base("Sound Capture", "Capture", "Capture the audio frequencies from the left and right channel from an input (eg. microphone).", "Firefly", "Audio") { }

        #endregion

        #region Input and output

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Default 0.1. Values above 1 are clamped to the whole buffer, and values that round
            // below one sample give one sample.
            pManager.AddNumberParameter("Time Period", "T", "Time period in seconds. Note: Maximum one second", GH_ParamAccess.item, 0.1);
            pManager.AddBooleanParameter("Start/Stop sound capture", "S", "Start/Stop sound capture", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Wave pressure samples from left channel", "L", "Wave pressure samples from the left channel", GH_ParamAccess.list);
            pManager.AddNumberParameter("Wave pressure samples from right channel", "R", "Wave pressure samples from the right channel", GH_ParamAccess.list);
            pManager.AddNumberParameter("Volume", "V", "Average Volume", GH_ParamAccess.item);
        }

        #endregion

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Firefly_X.Properties.Resources.Icon_SoundCapture2; }
        }

        /// <summary>
        /// Solves only when both inputs have data; otherwise no output is set.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double dTimePeriod = 0;
            bool bRun = false;
            double totalvolume = 0;

            if (DA.GetData<double>(0, ref dTimePeriod) && DA.GetData<bool>(1, ref bRun))
            {
                List<double> waveform_l = new List<double>();
                List<double> waveform_r = new List<double>();

                if (bRun)
                {
                    if (!SoundIn.Listening) SoundIn.Start();

                    if (SoundIn.Listening)
                    {
                        // Example: 1000 samples in WaveLeft and T 0.1 give 100 samples, starting
                        // at index 900. T 2 gives 1000 samples from index 0, and T 0.0001 gives 0,
                        // which is raised to 1.
                        int samplecount = (int)(SoundIn.WaveLeft.Count * dTimePeriod);
                        if (samplecount < 1)
                            samplecount = 1;
                        else if (samplecount > SoundIn.WaveLeft.Count)
                            samplecount = SoundIn.WaveLeft.Count;

                        // The start index is measured against the count before GetLatestSample,
                        // and the loop runs to the buffer's current end, using the same index in
                        // both channels.
                        int startingIndex = SoundIn.WaveLeft.Count - samplecount;

                        SoundIn.GetLatestSample();

                        for (int i = startingIndex; i < SoundIn.WaveLeft.Count; ++i)
                        {
                            waveform_l.Add(SoundIn.WaveLeft[i]);
                            waveform_r.Add(SoundIn.WaveRight[i]);
                            // V adds the absolute left and right values over the window without
                            // dividing by the sample count. For example, sample pairs 0.2/-0.1 and
                            // -0.3/0.4 give 1.0.
                            totalvolume += Math.Abs(SoundIn.WaveLeft[i]) + Math.Abs(SoundIn.WaveRight[i]);
                        }
                    }
                }
                else
                    SoundIn.Stop();

                // L and R are set only when samples were read. V is always set here, and is 0 when
                // capture is stopped or not listening.
                if (waveform_l.Count > 0)
                    DA.SetDataList(0, waveform_l);

                if (waveform_r.Count > 0)
                    DA.SetDataList(1, waveform_r);

                DA.SetData(2, totalvolume);
            }


        }
    }
}
