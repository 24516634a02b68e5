using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Firefly_X
{
    /// <summary>
    /// Builds a sawtooth in which each sample is amp times the fractional part of i*freq+phase, so
    /// every value lies in [0, amp).
    /// </summary>
    public class Waveform_Generator : GH_Component
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Waveform_Generator()
            : base("Waveform Generator", "Waveform", "Generate different types of waveform patterns.", "Firefly", "Audio")
        {
        }

        /// <summary>
        /// Register Inputs
        /// </summary>
        /// <param name="pManager"></param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Duration", "D", "Time Period (in seconds) for waveform (Note: maximum 1.0 second)", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Frequency", "F", "Frequency of waveform (in Hertz)", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("Phase Shift", "P", "Phase Shift (Note: -1.0 to 1.0)", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Amplitude", "A", "Amplitude", GH_ParamAccess.item, 1.0);
        }

        /// <summary>
        /// Register Output Parameters.
        /// </summary>
        /// <param name="pManager"></param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Waveform Samples", "W", "Waveform Samples", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double duration = 0.0;
            double freq = 0.0;
            double phase = 0.0;
            double amp = 0.0;

            //Get the Parameters from the Component UI
            if (!DA.GetData(0, ref duration)) { return; }
            if (!DA.GetData(1, ref freq)) { return; }
            if (!DA.GetData(2, ref phase)) { return; }
            if (!DA.GetData(3, ref amp)) { return; }

            // These clamps keep the sample count between 22 and 22500 and the phase within -1 to
            // 1. Frequency has no upper bound, and an amplitude of 0 gives all zeros.
            if (duration >= 1.0) { duration = 1.0; }
            else if (duration <= 0.001) { duration = 0.001; }
            if (freq <= 1.0) { freq = 1.0; }
            if (phase <= -1.0) { phase = -1.0; }
            else if (phase >= 1.0) { phase = 1.0; }
            if (amp <= 0.0) { amp = 0.0; }

            // The rate is fixed at 22500 samples per second and truncated. The default 0.1 s gives
            // 2250 samples, and the minimum 0.001 s gives 22.
            int sample_period = (int)(duration * 22500);

            List<double> waveform_samples = new List<double>();

            for (int i = 0; i < sample_period; i++) 
            {
                // Math.Floor keeps a negative phase in range. With phase -0.25 and i 0, x is -0.25,
                // giving 0.75*amp.
                double x = i * freq / 22500 + phase;
                waveform_samples.Add(amp * (x - Math.Floor(x)));
            }

            //Output Results
            DA.SetDataList(0, waveform_samples);
        }

        /// <summary>
        /// Component GUID
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{40AEBA9C-7CFA-11E1-934D-18474824019B}"); }
        }

        /// <summary>
        /// Component Exposure
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }
    }
}
