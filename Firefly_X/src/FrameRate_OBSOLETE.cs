/*
 * Grasshopper component that, each time it solves with input data, measures the milliseconds since
 * its previous solve. It also keeps an exponentially weighted frames-per-second average. The tick
 * stamp lives in the instance, so the first interval is measured from construction. Hidden
 * exposure keeps it off the toolbar, while the fixed GUID still identifies it in saved
 * definitions.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;


using Grasshopper.Kernel;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class FrameRate_OBSOLETE : GH_Component{


        private double fpsavg;
        private long ticky = DateTime.Now.Ticks;


        public FrameRate_OBSOLETE(): base("Frame Rate", "FrameRate", "Time in milliseconds since the data was updated.", "Firefly","Utility"){}


        protected override void RegisterInputParams (GH_InputParamManager pManager) {
            pManager.AddGenericParameter("Data", "D", "Data to be updated.", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams (GH_OutputParamManager pManager) {
            pManager.AddNumberParameter("Refresh Rate", "T", "Time in milliseconds since the data was updated.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Frames Per Second", "FPS", "Approximate frames per second. Note: Takes the average of last five fps values.", GH_ParamAccess.item);
        }
        protected override void SolveInstance (IGH_DataAccess DA) {
            object _x = new object();
            if (DA.GetData(0, ref _x)){


                //calculate time
                long timey = ticky;
                ticky = DateTime.Now.Ticks;
                // Ticks are 100 ns each, so multiplying by 0.0001 gives milliseconds: 200,000
                // ticks are 20 ms.
                double msec = (ticky - timey) * .0001;
                double newfps = (1000 / msec);


                double n;
                // Intervals under 100 ms (above 10 fps) keep 95% of the old average. Example: with
                // an average of 30, an interval of 20 ms gives 50 fps, so the new average is
                // 30*0.95+50*0.05 = 31.
                if (msec < 100){//slow it down if the rate gets too fast
                    n = .95;
                }else{
                    n = .5;
                }
                double n2 = 1-n;

                fpsavg = fpsavg * n + newfps * n2;


                DA.SetData(0, msec);
                DA.SetData(1, fpsavg);
            }
        }
        public override Guid ComponentGuid{
            get {return new Guid("{a3707fd4-d2a6-4021-b97b-fd4b2e1a8102}");}}
        public override GH_Exposure Exposure{
            get {return GH_Exposure.hidden; }
        }
        protected override Bitmap Icon{get{return Firefly_X.Properties.Resources.Icon_FrameRate2;}}
    }
}
