/*
 * Counts each solve in which the integer input V changes to 1 from a different previous value. It
 * reports state 1 whenever that count is a multiple of M, and resets the count to zero at that
 * point. The previous value and the count are kept in fields, so the result depends on the
 * sequence of solves and not on the current inputs alone.
 */
using System;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Parameters.Hints;

namespace Firefly_X
{
    public class State_Detection : GH_Component
    {
        /// <summary>
        /// Count of changes to 1 since the last reset.
        /// </summary>
        public int _cnt;
        /// <summary>
        /// Previous V; it starts at 0, so a first input of 1 already counts as a change.
        /// </summary>
        public int pv;

        #region init

        public State_Detection()
            : base("State Detection", "Detect", 
                    "Used when you want to detect when something has switched from LOW to HIGH (0 or 1) or vice versa.  For more information see: http://arduino.cc/en/Tutorial/ButtonStateChange", "Firefly", "Utility")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Value", "V", "Incoming value to test.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Modulo", "M", "Modulo value to determine the number of state changes before a switch is made.", GH_ParamAccess.item, 2);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Current State", "S", "Current State", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Counter", "C", "Counter", GH_ParamAccess.item);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{bab72a83-1e58-4e82-90b9-275daaa47b6b}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quinary; }
        }

        #endregion

        private void ScheduleDelegate(GH_Document doc)
        {
            this.ExpireSolution(false);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Integer gint = new GH_Integer();
            GH_Integer moduloInt = new GH_Integer();
            int value = 0;
            if (DA.GetData(0, ref gint))
            {
                if (DA.GetData(1, ref moduloInt))
                {
                    int _int = gint.Value;
                    int modint = moduloInt.Value;

                    // Any change to 1 counts, for example 5 to 1, not only 0 to 1.
                    if (_int != pv)
                    {
                        if (_int == 1)
                        {
                            _cnt++;
                        }
                    }

                    pv = _int;
                    // Trace with M = 2 on a fresh component: V 0 gives S 1 and C 0, because 0 is a
                    // multiple; V 1 gives C 1 and S 0; V 0 keeps C 1 and S 0; V 1 makes the count
                    // 2, so S is 1 and C is reported as 0.
                    if (_cnt % modint == 0)
                    {
                        value = 1;
                        _cnt = 0;
                    }
                    else
                    {
                        value = 0;
                    }
                    
                    DA.SetData(0, value);
                    // Reports the count after any reset from the step above.
                    DA.SetData(1, _cnt);
                    
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Firefly_X.Properties.Resources.Icon_StateDetect;
            }
        }
    }
}
