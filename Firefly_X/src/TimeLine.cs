/*
 * A Grasshopper component that plays a timeline with no inputs and sets one output to true or
 * false for each event bar. While run_state is set, each solve turns elapsed tick time into
 * normalized_time, a fraction from 0 to 1 of CycleTime. It then schedules another solve 20 ms
 * later, so the component keeps re-solving itself until run_state is cleared. The event bars live
 * on the custom attributes it creates, and output i reports whether the play head lies inside bar
 * i.
 */
using System;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;



namespace Firefly_X
{
    public class TimeLine : GH_Component
    {
        public bool Is_Handle_Moving = false;

        public TimeSpan CycleTime = new TimeSpan(0, 0, 5);

        public bool repeat = true;

        private GH_Document mydoc = null;

        /// <summary>
        /// Tick count treated as the start of the current cycle. On resume it is moved back, so the
        /// elapsed time already includes the part of the cycle that was played.
        /// </summary>
        private long start_time;

        public double normalized_time;

        public bool run_state;

        /// <summary>
        /// Run state seen by the previous solve. A change from false to true marks a resume.
        /// </summary>
        private bool was_running;

        public TimeLine() :
            base("Time Line", "Time Line", "Time Line", "Firefly", "Utility")
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Timeline Event 1", "E1", "Timeline Event", GH_ParamAccess.item);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{b13ae045-fe40-42ca-85fe-46246dfc300e}"); }
        }

        public override GH_Exposure Exposure
        {
            // Hidden exposure keeps the component out of the toolbar panels.
            get { return GH_Exposure.hidden; }
        }

        public override void CreateAttributes()
        {
            // SolveInstance reads the event bars from this attributes type. With any other
            // attributes the cast gives null and no output is set.
            m_attributes = new Wave_Builder_Attributes(this);
        }

        public void UnregisterEvents()
        {
            // Removing a handler that is not attached has no effect, so repeated calls are
            // harmless.
            Instances.DocumentServer.DocumentRemoved -= OnDocRemoved;
            if (mydoc != null)
            {
                mydoc.ObjectsDeleted -= ObjectsDeleted;
            }
            mydoc = null;
        }

        public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
        {
            GH_Document ghdoc = OnPingDocument();

            // A null ping means the component no longer belongs to any document.
            if (ghdoc == null || ReferenceEquals(ghdoc, doc))
            {
                UnregisterEvents();
                return;
            }
        }

        public void ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            if (e.Objects.Contains(this))
            {
                UnregisterEvents();
            }
        }

        private void ScheduleDelegate(GH_Document doc)
        {
            // Passing false only marks the solution expired. The solution that ScheduleSolution
            // starts then runs SolveInstance again.
            ExpireSolution(false);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // While paused the play head stays put; on Play it carries on from where it stopped.
            if (run_state)
            {
                if (!was_running)
                {
                    // With a 5000 ms cycle and normalized_time 0.4, start_time becomes now minus
                    // 2000, so play resumes at 40%.
                    start_time = Environment.TickCount - (long)(normalized_time * CycleTime.TotalMilliseconds);
                }

                // With a 5000 ms cycle, a delta of 1250 gives 0.25. When the cycle has run out, the
                // start is reset (or, without repeat, play stops) and normalized_time keeps its last
                // value until the next solve.
                long delta = (Environment.TickCount - start_time);

                if (delta < CycleTime.TotalMilliseconds)
                {
                    normalized_time = delta / CycleTime.TotalMilliseconds;
                }
                else if (repeat)
                {
                    start_time = Environment.TickCount;
                }
                else
                {
                    run_state = false;
                }
            }
            was_running = run_state;

            // Each output is true while the play head is inside its event bar.
            Wave_Builder_Attributes attributes = m_attributes as Wave_Builder_Attributes;
            // The play head in seconds. For example, 0.25 of a 5 s cycle is 1.25 s, which is
            // compared with each bar's Time0 and Time1.
            double now = normalized_time * CycleTime.TotalSeconds;
            for (int i = 0; attributes != null && i < Params.Output.Count && i < attributes.Draggables.Count; i++)
            {
                DraggableRectResize bar = attributes.Draggables[i] as DraggableRectResize;
                DA.SetData(i, bar.Time0 <= now && now < bar.Time1);
            }

            if (run_state)
            {
                // Re-solving every 20 ms drives playback. When run_state goes false, no further
                // solve is scheduled and the play head freezes.
                OnPingDocument().ScheduleSolution(20, ScheduleDelegate);
            }
        }
    }
}
