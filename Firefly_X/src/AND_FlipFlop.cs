/*
 * Keeps one boolean state across solves and flips it only when Set and Reset both arrive true; any
 * other input pair leaves the state as it was. Each solve reads both inputs, may toggle the stored
 * state, and then writes the state and its complement to the two outputs.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Drawing;
using System.Web.Script.Serialization;


using Firefly_Bridge;



namespace Firefly_X
{
    public class AND_FlipFlop : GH_Component
    {
        /// <summary>
        /// Stored state, false when the component is created. It is a field of the component, so it
        /// persists between solves.
        /// </summary>
        private bool FOutput;
        public AND_FlipFlop()
            : base("AND Flip Flop", "AND FlipFlop",
                "The AND flip-flop differs from the NOR flip-flop in the sense that the output gate is determined by its present output state as well the states of both of its inputs. Thus, in a AND flip-flop, the output will not change if both S and R are false, but will toggle to its complement if both inputs are set to true.",
                "Firefly", "Utility")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Set", "S", "Set input", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Reset", "R", "Reset input", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Output","O", "Output", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Inverse Output","I", "Inverse Output", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool theSet = false;
            bool theReset = false;
            
            // If either input can't be read, nothing is toggled and neither output is set.
            if (DA.GetData(0,ref theSet) && DA.GetData(1,ref theReset))
            {

                // The nested checks mean S and R are both true. Example: with state false, S true
                // and R true gives true; S true and R false leaves it false.
                if (theSet)
                    if (theReset)
                        FOutput = !FOutput;

                // Both outputs are written on every successful read, so the current state is shown
                // even when it did not change.
                DA.SetData(0, FOutput);
                DA.SetData(1, !FOutput);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{389d9246-d255-4988-9dbb-952efe58e342}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.quinary;
            }
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.Icon_AND_FlipFlop; }
        }
    }

}
