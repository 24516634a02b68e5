/*
 * Produces a reduced-resolution Firefly bitmap from an input bitmap. Each solve copies the input
 * into a working bitmap and limits the requested size to at least 2 and at most the bitmap's
 * current size. It then resizes the working bitmap with SetResolution, marks it changed and
 * outputs it.
 */
using System;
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
    public class Image_Resize : GH_Component
    {
        /// <summary>
        /// Working bitmap reused across solves; the same instance is output for each solve's first
        /// item.
        /// </summary>
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        public Image_Resize()
            : base("Resize Bitmap", "Resize",
                "Change the resolution of a Firefly Bitmap",
                "Firefly", "Vision")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddIntegerParameter("New Resolution in X-axis", "Rx", "New Resolution in X-axis", GH_ParamAccess.item, 80);
            pManager.AddIntegerParameter("New Resolution in Y-axis", "Ry", "New Resolution in Y-axis", GH_ParamAccess.item, 60);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper bitmap = new GH_ObjectWrapper();
            int resolution_x = 0;
            int resolution_y = 0;
            if (DA.GetData(0,ref bitmap) && DA.GetData(1,ref resolution_x) && DA.GetData(2,ref resolution_y))
            {
                // Requests of 2 or less become 2. Example: Rx 0 gives a result 2 pixels wide.
                if(resolution_x <= 2)
                    resolution_x = 2;
                if(resolution_y <= 2)
                    resolution_y = 2;

                try
                {
                    // Get the input Bitmap
                    Firefly_Bitmap theInputBitmap = (Firefly_Bitmap)bitmap.Value;
                    // The first item of a solve refills the kept instance, and later items get
                    // fresh clones, so each output item is a separate bitmap object.
                    if (theBitmap == null || DA.Iteration > 0)
                        theBitmap = theInputBitmap.Clone();
                    else
                        theInputBitmap.CopyPixelsTo(ref theBitmap);


                    // Sizes are capped at the source size, so this can only shrink the image or
                    // keep its size. Example: a 640 x 480 source with Rx 1000 and Ry 60 becomes
                    // 640 x 60.
                    if (resolution_x >= theBitmap.Rx)
                        resolution_x = theBitmap.Rx;
                    if (resolution_y >= theBitmap.Ry)
                        resolution_y = theBitmap.Ry;


                    theBitmap.SetResolution(resolution_x, resolution_y);
                
                    // Marks the bitmap as changed after SetResolution and before it is output.
                    theBitmap.needupdate = true;
                    DA.SetData(0, theBitmap);

                }
                catch (InvalidCastException iCe)
                {
                    // A value on Bmp that is not a Firefly bitmap ends up here: a warning is shown
                    // and there is no output.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, iCe.Message.ToString());
                }
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{d9666768-0a2c-46e2-bfb6-52e5c9bbecb9}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.Icon_Bitmap_Resize; }
        }
    }
}
