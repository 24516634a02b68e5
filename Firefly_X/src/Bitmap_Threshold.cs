/*
 * Turns a Firefly bitmap into pure black and white. Each pixel's weighted gray level, scaled to
 * 0..1, is compared with a threshold. Alpha is copied unchanged from the input. A working bitmap
 * is kept across solves and refilled from each input.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Firefly_Bridge;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Firefly_X
{
    public class Bitmap_Threshold : GH_Component
    {
        /// <summary>
        /// Output buffer, refilled from the input on each solve.
        /// </summary>
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        
        public Bitmap_Threshold() : base("Bitmap Threshold", "Threshold", "Using the Average Dithering, find the threshold " +
            "color quantization of an image.", "Firefly", "Vision") {}
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddNumberParameter("Threshold Value", "t", "Threshold Value", GH_ParamAccess.item, (double)0.5);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Threshold Bitmap", "Bmp", "Threshold Bitmap", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper GHBitmap = new GH_ObjectWrapper();
            double threshold_val = 0.0; 
           // Both inputs must be read before anything is computed.
           if (DA.GetData(0, ref GHBitmap) && DA.GetData(1, ref threshold_val))
            {
                // Clamps to 0..1. At 0 every pixel turns white; at 1 only pixels whose gray level
                // reaches 255 do.
                if (threshold_val <= 0.0)
                    threshold_val = 0.0;
                else if (threshold_val >= 1.0)
                    threshold_val = 1.0;

                try
                {
                    Firefly_Bitmap theImagINBitMap = (Firefly_Bitmap)GHBitmap.Value;

                    // In later iterations of one solution, a fresh clone is made instead of
                    // overwriting the buffer in place.
                    if (this.theBitmap == null || DA.Iteration > 0)
                        this.theBitmap = theImagINBitMap.Clone();
                    else
                        theImagINBitMap.CopyPixelsTo(ref this.theBitmap);


                    // The weights sum to 1.0, so the weighted gray level stays within 0..255.
                    double gray_r = 0.3;
                    double gray_g = 0.59;
                    double gray_b = 0.11;

                    double scaleByte = 1.0 / 255.0;
                    
                    for (int j = 0; j < theBitmap.Ry; j++)
                    {
                        for (int i = 0; i < theBitmap.Rx; i++)
                        {
                            // For example, R=200, G=100, B=50 gives 60 + 59 + 5.5 = 124.5, about
                            // 0.488 after scaling, which is black at t = 0.5.
                            double u = (gray_r * theBitmap.pixels[i, j].R) + (gray_g * theBitmap.pixels[i, j].G) + (gray_b * theBitmap.pixels[i, j].B);
                         
                            u = theBitmap.ClampNum(u, 0, 255);
                            u *= scaleByte;

                            // Pixels at or above the threshold become white, and all others become
                            // black.
                            if (u >= threshold_val)
                            {
                                theBitmap.pixels[i, j].R = 255;
                                theBitmap.pixels[i, j].G = 255;
                                theBitmap.pixels[i, j].B = 255;
                            }
                            else
                            {
                                theBitmap.pixels[i, j].R = 0;
                                theBitmap.pixels[i, j].G = 0;
                                theBitmap.pixels[i, j].B = 0;
                            }
                            // Alpha comes from the untouched input pixel, so only colour is
                            // quantised.
                            theBitmap.pixels[i, j].A = theImagINBitMap.pixels[i, j].A;
                        }
                    }
                    // Marks the buffer as changed after its pixels were written.
                    theBitmap.needupdate = true;
                    DA.SetData(0, theBitmap);

                }
                catch (InvalidCastException ex)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message.ToString());
                }
            }
        }

        public override Guid ComponentGuid { get { return new Guid("{b81d26ef-4a5d-40e9-beb5-c563e93a3b37}"); } }
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon_Bitmap_Threshold; } }
    }
}
