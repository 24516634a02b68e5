/*
 * Outputs the colour negative of a Firefly bitmap. The input's pixels are first copied into a
 * working bitmap. Then each pixel's red, green and blue are replaced by 255 minus their value, and
 * alpha is taken from the input. The changed bitmap is marked for update and output.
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
    public class Invert : GH_Component
    {
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        public Invert()
            : base("Invert", "Invert",
                "Invert a Firefly Bitmap.",
                "Firefly", "Vision")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Inverted Bitmap", "Bmp", "Inverted Bitmap", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper bitmap = new GH_ObjectWrapper();

            
            if (DA.GetData(0,ref bitmap))
            {
                try
                {

                    // Get the input Bitmap
                    Firefly_Bitmap theInputBitmap = (Firefly_Bitmap)bitmap.Value;
                    // Iteration 0 reuses the kept bitmap. Each later item in the same solve gets
                    // its own clone, so outputs from earlier items are not overwritten.
                    if (theBitmap == null || DA.Iteration > 0)
                        theBitmap = theInputBitmap.Clone();
                    else
                        theInputBitmap.CopyPixelsTo(ref theBitmap);

                    for (int y = 0; y < theBitmap.Ry; y++)
                    {
                        for (int x = 0; x < theBitmap.Rx; x++)
                        {
                            // Channels are read from the working copy, which holds the input's
                            // values at this point. Example: R 200 becomes 55, and R 0 becomes
                            // 255.
                            double r = 255 - (double)theBitmap.pixels[x, y].R;
                            // Channel bytes already lie in 0 to 255, so 255 minus them stays in
                            // range; the clamp bounds the value before the byte cast.
                            r = theBitmap.ClampNum(r, 0, 255);

                            double g = 255 - (double)theBitmap.pixels[x, y].G;
                            g = theBitmap.ClampNum(g, 0, 255);

                            double b = 255 - (double)theBitmap.pixels[x, y].B;
                            b = theBitmap.ClampNum(b, 0, 255);

                            theBitmap.pixels[x, y].R = (byte)r;
                            theBitmap.pixels[x, y].G = (byte)g;
                            theBitmap.pixels[x, y].B = (byte)b;
                            // Alpha is not inverted. It is copied from the input, so transparency
                            // is kept.
                            theBitmap.pixels[x, y].A = theInputBitmap.pixels[x, y].A;
                        }
                    }

                    theBitmap.needupdate = true;
                    DA.SetData(0, theBitmap);

                }
                catch (InvalidCastException iCe)
                {
                    // Reached when the input is not a Firefly bitmap; a warning is shown and
                    // nothing is output.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, iCe.Message.ToString());
                }
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{ea711cfe-e6d4-479e-aaa7-09698e994221}"); }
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
            get { return Properties.Resources.Icon_Bitmap_Invert2; }
        }
    }
}
