using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using talvino;
using Firefly_Bridge;
using Grasshopper.Kernel.Types;
using Firefly_X.Properties;

namespace Firefly_X
{
    /// <summary>
    /// Outputs the pixel resolution of a Firefly_Bitmap
    /// </summary>
    public class Bitmap_Info : GH_Component
    {
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        /// <summary>
        /// Initializes a new instance of the Bitmap_Info class.
        /// Subcategory the name(folder) in which this component will be assigned.
        /// </summary>
        public Bitmap_Info()
            : base("Bitmap Info", "Info",
                "Statistics about a Firefly Bitmap.",
                "Firefly", "Vision")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Generic rather than typed, so any wrapped object arrives here; SolveInstance then
            // treats the wrapped value as a Firefly_Bitmap.
            pManager.AddGenericParameter("Firefly Bitmap", "Bmp", "Firefly Bitmap", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Pixel Resolution in X-axis", "Rx", "Pixel Resolution in X-axis", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Pixel Resolution in Y-axis", "Ry", "Pixel Resolution in Y-axis", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper goo = new GH_ObjectWrapper();
            // When the input is empty or its data cannot be fetched, neither output gets a value
            // for this solution.
            if (DA.GetData(0, ref goo))
            {
                try
                {
                    Firefly_Bitmap fbmp = (Firefly_Bitmap)goo.Value;
                    fbmp.needupdate = true;
                    // Rx goes to output 0 and Ry to output 1, matching the order registered in
                    // RegisterOutputParams.
                    DA.SetData(0, fbmp.Rx);
                    DA.SetData(1, fbmp.Ry);
                }
                catch (InvalidCastException e)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message.ToString());
                }
            }
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Icon_Bitmap_Info;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{ca74bcd2-395e-4fba-9f5a-f323368abfcc}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                // Secondary places this component in the second group of the Vision panel.
                return GH_Exposure.secondary;
            }
        }
    }
}
