/*
 * Applies exponential smoothing: each solve returns F times the previous result plus (1 − F) times
 * the new value. The previous result is kept in p_val between solves. p_val starts at 0 and is
 * never reset, so the output ramps up from 0 toward the input. Every later input, including
 * successive items of a list, feeds the same running value.
 */
using System;
using Grasshopper.Kernel;

namespace Firefly_X
{
    public class Temporal_Smoothing : GH_Component
    {
        public double p_val = 0f;
        public Temporal_Smoothing() : base( "Smoothing Temporal", "Smoothing", "This smoothing algorithm returns a smoothed value that is the sum of the weighted average of the previous observations and the current value.", "Firefly", "Utility" ){ }

        #region Register and Solve
        protected override void RegisterInputParams( GH_InputParamManager pManager )
        {
            pManager.AddNumberParameter( "Number", "V", "Incoming value to smooth", GH_ParamAccess.item );
            pManager.AddNumberParameter( "Smoothing Factor", "F", "Smoothing Factor where, 0.0 < F < 1.0.  Note: The higher the value, the longer it will take to converge.", GH_ParamAccess.item, 0.9 );
        }

        protected override void RegisterOutputParams( GH_OutputParamManager pManager )
        {
            pManager.AddNumberParameter( "Smoothed Value", "S", "The smoothed value", GH_ParamAccess.item );
        }

        protected override void SolveInstance( IGH_DataAccess DA )
        {
            double sFact = 0f;
            double curVal = 0f;

            if (DA.GetData( 0, ref curVal ) && DA.GetData(1, ref sFact)) {
                // F is capped at 0.999 so each new value keeps at least 0.1% of the weight and the
                // output can still move. Negative F is raised to 0, which passes the input
                // straight through.
                if (sFact >= 0.999) {
                    sFact = 0.999;
                }
                else if(sFact<0.0){
                  sFact = 0.0;
                }

                double s2Fact = 1.0 - sFact;
                // For example, with F 0.9 and a steady input of 10, successive solves give 1, 1.9,
                // 2.71 and so on, approaching 10.
                p_val *= sFact;
                p_val += curVal * s2Fact;
                DA.SetData( 0, p_val );
            }
        }
        #endregion

        #region General
        public override Guid ComponentGuid
        {
            // This Guid identifies the component type in saved files, so it must stay constant.
            get { return new Guid("{86d81693-c74c-4575-afd9-0f6fca2a81c2}"); }
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }

        protected override System.Drawing.Bitmap Icon {
            get { return Properties.Resources.Icon_Smoothing_Temporal; }
        }
        #endregion
    }
}
