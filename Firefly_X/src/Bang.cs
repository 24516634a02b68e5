/*
 * Grasshopper component that turns level changes of a boolean input into one-solve pulses, with
 * FWasSet holding the last accepted level between solves.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Firefly_X
{
    public class Bang : GH_Component
    {
        #region Constructors

        private bool FWasSet; //remember the previous generation state

        public Bang() : base("Bang", "Bang", "Detects when an input boolean has switched states. The equivalent of a 'Bang' component in other programs like MAX/MSP, Pd, and VVVV. Note: This component requires the use of the GH_Timer component.", "Firefly", "Utility") { }

        #endregion

        #region Input and output

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Boolean Input", "B", "Boolean input to test.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("True State", "T", "Returns a momentary true value when the input has switched to the True condition.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("False State", "F", "Returns a momentary true value when the input has switched to the False condition.", GH_ParamAccess.item);
        }

        #endregion

        /// <summary>
        /// T is true only on the solve where the input goes from false to true, and F only where it
        /// goes from true to false; every other solve outputs false on both. Example: inputs false,
        /// true, true, false give T on the second solve and F on the fourth. FWasSet starts false,
        /// so a first input of false gives no pulse.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool bInput = false;
            if (DA.GetData<bool>(0, ref bInput))
            {
                bool bTrue = false;
                bool bFalse = false;
                if (FWasSet == false && bInput == true)
                {
                    FWasSet = true;
                    bTrue = true;

                }
                else if (FWasSet == true && bInput == false)
                {
                    FWasSet = false;
                    bFalse = true;
                }

                DA.SetData(0, bTrue);
                DA.SetData(1, bFalse);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{c0bee0d5-75dc-4b71-a8b7-6a45dce2f3a2}"); }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quinary; }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Firefly_X.Properties.Resources.Icon_Bang2; }
        }
    }
}
