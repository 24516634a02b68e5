/*
 * Adds up, in milliseconds, the time that the Start/Stop input spends true, across any number of
 * start/stop cycles until Reset. Edges are found by comparing each solve's trigger with pset, the
 * value from the previous solve. A rise stores the start tick and a fall adds the time since then.
 * The output changes only on a fall or a reset, not while the watch is running.
 */
namespace Firefly_X
{

    using Grasshopper.Kernel;
    using System;
    using System.Drawing;

    public class StopWatch : GH_Component
    {
        /// <summary>
        /// ticky holds the latest tick that was read, and tick0 holds the tick at which the current
        /// run started.
        /// </summary>
        public long ticky = System.DateTime.Now.Ticks;
        private long tick0;
        /// <summary>
        /// pset starts false, so the first true input counts as a start.
        /// </summary>
        public bool pset = false;
        private double elapsed = 0f;
        public StopWatch() : base( "Stop Watch", "Elapsed", "Elapsed time in milliseconds since the stop watch was started", "Firefly", "Utility" ){ }

        #region Register and Solve
        protected override void RegisterInputParams( GH_InputParamManager pManager )
        {
        pManager.AddBooleanParameter( "Start/Stop", "S", "Start/Stop the Stop Watch", GH_ParamAccess.item, false );
        pManager.AddBooleanParameter( "Reset", "R", "Reset the Stop Watch", GH_ParamAccess.item, false );
        }
        protected override void RegisterOutputParams( GH_OutputParamManager pManager )
        {
            pManager.AddIntegerParameter( "Elapsed Time", "T", "Elapsed time in milliseconds since the stop watch was started.", GH_ParamAccess.item );
        }
        protected override void SolveInstance( IGH_DataAccess DA )
        {
            bool trigger = false;
            bool reset = false;

            if (DA.GetData( 0, ref trigger ) && DA.GetData(1, ref reset)) {
                // Only a change of trigger acts. Repeated true or false solves leave elapsed as it
                // was.
                if (trigger != pset) {
                    if (trigger == true) {
                        ticky = System.DateTime.Now.Ticks;
                        tick0 = ticky;
                    } else if (trigger == false) {
                        ticky = System.DateTime.Now.Ticks;
                        // DateTime ticks are 100 ns each, so multiplying by 0.0001 gives
                        // milliseconds. For example, 25,000,000 ticks become 2500 ms.
                        elapsed += (ticky - tick0) * 0.0001d;
                    }
                }
                // Reset is applied after the edge handling, so a stop that arrives with reset true
                // discards that run as well. A reset while running zeroes the total but keeps
                // tick0, so the current run still counts at the next stop.
                if (reset == true) {
                    elapsed = 0;
                }
                pset = trigger;
                DA.SetData( 0, elapsed );
            }
        }
        #endregion

        #region General
        public override Guid ComponentGuid
        {
            // This Guid identifies the component type in saved files, so it must stay constant.
            get { return new Guid("{777ef64e-d261-498c-af3a-fb58e8c3bdb3}"); }
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }

        protected override System.Drawing.Bitmap Icon {
            get { return Properties.Resources.Icon_StopWatch; }
        }
        #endregion
    }
}
