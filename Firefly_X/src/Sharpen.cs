/*
 * Sharpens a Firefly_Bitmap with a 3×3 convolution kernel whose centre weighs 5 and whose four
 * edge neighbours weigh −1. SolveInstance fills the reused theBitmap field from the input. For
 * each pixel it sums the weighted neighbours read from the input bitmap and writes the bounded
 * result into theBitmap. Reading from the input rather than theBitmap keeps already-sharpened
 * pixels from feeding into their neighbours.
 */
#region Usings
using System;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Firefly_Bridge;
#endregion

namespace Firefly_X
{
    public class Sharpen : GH_Component
    {
        /// <summary>
        /// Output buffer kept between solutions; every pixel in it is overwritten from the input on
        /// each run.
        /// </summary>
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        public Sharpen()
            : base("Sharpen", "Sharpen",
            "Sharpen a Firefly Bitmap.",
            "Firefly", "Vision")
        { }

        #region GH_Component Values
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Sharpened Bitmap", "Bmp", "Sharpened Bitmap", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper wrapBitmap = new GH_ObjectWrapper();

            //====== GET DATA ======
            if (!DA.GetData(0, ref wrapBitmap)) return;

            //====== APPLY COLOR MATRIX ======
            try
            {
                // With factor 1 and bias 0 the weighted sum passes through unchanged before
                // bounding.
                double factor = 1.00;
                double bias = 0.00;
                // The weights sum to 1, so a region of uniform colour keeps its value, while a
                // pixel of 100 surrounded by 80s becomes 500 − 320 = 180.
                double[,] filter = new double[,]
                                    { 
                                        {0.00, -1.00, 0.00},
                                        {-1.00, 5.00, -1.00},
                                        {0.00, -1.00, 0.00}
                                    };

                Firefly_Bitmap bmp = (Firefly_Bitmap)wrapBitmap.Value;
                // The first iteration copies into the existing buffer; later iterations get a
                // fresh clone.
                if (theBitmap == null || DA.Iteration > 0)
                {
                    theBitmap = bmp.Clone();
                }
                else
                {
                    bmp.CopyPixelsTo(ref theBitmap);
                }

                for (int r = 0; r < theBitmap.Ry; r++)
                {
                    for (int c = 0; c < theBitmap.Rx; c++)
                    {
                        double tempR = 0.00;
                        double tempG = 0.00;
                        double tempB = 0.00;

                        for (int filterX = 0; filterX < 3; filterX++)
                        {
                            for (int filterY = 0; filterY < 3; filterY++)
                            {
                                // Indices wrap around: at c = 0 and filterX = 0 this gives (Rx −
                                // 1) % Rx, the last column, so edge pixels sample the opposite
                                // edge. Adding Rx keeps the operand non-negative before the
                                // modulo.
                                int imageX = (c - 1 + filterX + theBitmap.Rx) % theBitmap.Rx;
                                int imageY = (r - 1 + filterY + theBitmap.Ry) % theBitmap.Ry;

                                // Samples come from bmp, the input, so each output depends only on
                                // unmodified pixels.
                                tempR += bmp.pixels[imageX, imageY].R * filter[filterX, filterY];
                                tempG += bmp.pixels[imageX, imageY].G * filter[filterX, filterY];
                                tempB += bmp.pixels[imageX, imageY].B * filter[filterX, filterY];
                            }
                        }

                        // Negative sums are cut to zero. A 0 pixel with four neighbours of 100
                        // sums to −400 and stays 0.
                        tempR = Math.Max(tempR, 0);
                        tempG = Math.Max(tempG, 0);
                        tempB = Math.Max(tempB, 0);

                        // The sum is truncated to int and bounded to 0..255 before the byte cast.
                        int newR = Math.Min(Math.Max((int)(factor * tempR + bias), 0), 255);
                        int newG = Math.Min(Math.Max((int)(factor * tempG + bias), 0), 255);
                        int newB = Math.Min(Math.Max((int)(factor * tempB + bias), 0), 255);

                        theBitmap.pixels[c, r].R = (byte)newR;
                        theBitmap.pixels[c, r].G = (byte)newG;
                        theBitmap.pixels[c, r].B = (byte)newB;
                        // Alpha is copied, not filtered.
                        theBitmap.pixels[c, r].A = bmp.pixels[c, r].A;

                    }
                }
                theBitmap.needupdate = true;

                DA.SetData(0, theBitmap);
            }
            catch (InvalidCastException ex)
            {
                // Raised when the Bmp input is not a Firefly_Bitmap; the warning is shown and
                // nothing is output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message.ToString());
            }

        }
        #endregion

        #region Additional Component Values
        public override Guid ComponentGuid
        {
            get { return new Guid("{89d6de63-1427-4b67-8e99-5962ffd84c72}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Firefly_X.Properties.Resources.Icon_Bitmap_Sharpen2; }
        }
        #endregion
    }
}
