using System;

using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Firefly_X
{
    public class FrameRate : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the FrameRate class.
        /// </summary>
        public FrameRate()
            : base("Frame Rate", "FrameRate", "Time in milliseconds since the data was updated.", "Firefly", "Utility")
		{
        }
        /// <summary>
        /// DateTime.MinValue means no solution has been timed yet.
        /// </summary>
        DateTime m_prevSolution;
        double interval;
        double m_frequency;
        double m_frequency_avg;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Refresh Rate", "T", "Number of milliseconds for the previous solution", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Frequency", "Hz", "Number of solutions per second at which Grasshopper is currently running", GH_ParamAccess.item);
        }

        /// <summary>
        /// Handlers are removed with new delegate instances. This works because delegates compare
        /// equal by target and method.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            if (document != null)
                document.SolutionStart += new GH_Document.SolutionStartEventHandler(SolutionStart);
            // The first solution in a new document must not measure its interval against the
            // previous document.
            m_prevSolution = DateTime.MinValue;
        }
        public override void RemovedFromDocument(GH_Document document)
        {
            if (document != null)
                document.SolutionStart -= new GH_Document.SolutionStartEventHandler(SolutionStart);
        }
        public override void MovedBetweenDocuments(GH_Document oldDocument, GH_Document newDocument)
        {
            if (oldDocument != null)
                oldDocument.SolutionStart -= new GH_Document.SolutionStartEventHandler(SolutionStart);
            if (newDocument != null)
                newDocument.SolutionStart += new GH_Document.SolutionStartEventHandler(SolutionStart);
            m_prevSolution = DateTime.MinValue;
        }

        /// <summary>
        /// Runs at the start of every document solution.
        /// </summary>
        void SolutionStart(object sender, EventArgs e)
        {
            // Expiring with false marks this component for recomputation without triggering an
            // extra solution.
            ExpireSolution(false);
            if (m_prevSolution == DateTime.MinValue)
            {
                m_frequency = 0;
            }
            else
            {
                DateTime time = DateTime.Now;
                interval = (time - m_prevSolution).TotalSeconds;
                // An interval of 0.04 s gives 25 Hz.
                m_frequency = 1 / interval;
                double alpha;
                // Below 0.1 s (above 10 Hz) the average moves slowly. Slower rates weight each new
                // sample at one half.
                if (interval < 0.1)
                    alpha = 0.95;
                else
                    alpha = .5;

                double beta = (1.0 - alpha);
                // Exponential moving average. With an average of 20 Hz, a sample of 30 Hz and
                // alpha 0.95, the result is 20*0.95 + 30*0.05 = 20.5.
                m_frequency_avg = m_frequency_avg * alpha + m_frequency * beta;
            }
            m_prevSolution = DateTime.Now;
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Document doc = OnPingDocument();
            if (doc == null) return;


            // Seconds are converted to whole milliseconds with truncation, so 0.0427 s becomes 42.
            DA.SetData(0, (int)(interval * 1000));
            // Outputs the smoothed frequency, not the latest instantaneous value.
            DA.SetData(1, (int)(m_frequency_avg));
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon_FrameRate2;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{b7170204-5bd0-42a8-bce7-be4d05f5789e}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }
    }
}
