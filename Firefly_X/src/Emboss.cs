/*
 * Applies a fixed 3×3 emboss convolution to each colour channel of an incoming Firefly bitmap and
 * outputs the result. SolveInstance first clamps the gain and bias inputs, then prepares the
 * output bitmap. It reads every neighbourhood from the untouched source while writing into the
 * output, so already-filtered pixels never feed into later ones. Neighbours that fall off an edge
 * wrap to the opposite side, and each channel result is scaled, offset by the bias and clamped to
 * a byte.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Expressions;

using System.Drawing;

using Rhino.Geometry;

namespace Firefly_X
{
    public class Emboss : GH_Component
    {
        /// <summary>
        /// Output bitmap kept between solutions, so the first iteration of a solve can refill its
        /// pixels instead of allocating a new bitmap.
        /// </summary>
        Firefly_Bridge.Firefly_Bitmap theBitmap = new Firefly_Bridge.Firefly_Bitmap();

        public Emboss()
            : base("Emboss", "Emboss", "Emboss a Firefly Bitmap.", "Firefly", "Vision")
        {
            
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            // Multiplies the convolution sum before the bias is added; SolveInstance raises
            // negative values to 0, which makes every pixel equal to the bias.
            pManager.AddNumberParameter("Threshold", "T", "Threshold", GH_ParamAccess.item, 1);
            // Added to every scaled sum; because the kernel weights total zero, a flat region
            // comes out at exactly this value, e.g. mid grey at 128.
            pManager.AddNumberParameter("Pixel Bias", "B", "Pixel Bias (0.0 to 255.0)", GH_ParamAccess.item, 128);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper FireBmp = new GH_ObjectWrapper();
            double fThreshold = 0;
            double fBias = 0;

            // Any missing input ends the solve without setting the output.
            if (!DA.GetData<GH_ObjectWrapper>(0, ref FireBmp)) { return; }
            if (!DA.GetData<double>(1, ref fThreshold)) { return; }
            if (!DA.GetData<double>(2, ref fBias)) { return; }


            if (fThreshold < 0.0) { fThreshold = 0.0; }
            if (fBias < 0.0) { fBias = 0.0; }
            else if (fBias > 255.0) { fBias = 255.0; }

            double threshold = fThreshold;
            double ibias = fBias;
            // The weights sum to 0 and the array equals its own transpose, so indexing it as
            // filter[dx, dy] gives the same result as [dy, dx]. The -1 weights sit toward lower X
            // and Y and the +1 weights toward higher X and Y.
            double[,] filter = new double[,] { { -1.0, -1.0, 0.0 }, { -1.0, 0.0, 1.0 }, { 0.0, 1.0, 1.0 } };

            try
            {
                // A wrapped value of another type throws InvalidCastException here, which the
                // catch below turns into a warning.
                Firefly_Bridge.Firefly_Bitmap SrcBmp = (Firefly_Bridge.Firefly_Bitmap)FireBmp.Value;

                //instantiate theBitmap if it's null
                if (theBitmap == null || DA.Iteration > 0)
                {
                    // Later iterations in the same solution each get a fresh clone, so writing
                    // into it does not alter the bitmap already handed out by an earlier
                    // iteration.
                    theBitmap = SrcBmp.Clone ();
                }
                else //otherwise copy the pixels from source to the active component bitmap
                {
                    // The first iteration reuses the existing buffer, refilled from the source
                    // before filtering.
                    SrcBmp.CopyPixelsTo(ref theBitmap);
                }

                    //loop through the source bitmap
                for (int Y = 0; Y < theBitmap.Ry; Y++)
                {
                    for (int X = 0; X < theBitmap.Rx; X++)
                    {

                        //ok, a convolution filter, start by holding the results in double vars
                        double R = 0;
                        double G = 0;
                        double B = 0;

                        //do a convolution
                        for (int dy = 0; dy < 3; dy++)
                        {
                            for (int dx = 0; dx < 3; dx++)
                            {
                                //tile the image so we do not have edge issues
                                int x = ((X - 1 + dx) + theBitmap.Rx) % theBitmap.Rx;
                                // Adding the size before the modulo keeps the index non-negative:
                                // at Y = 0 with dy = 0 the row is (-1 + Ry) % Ry = Ry - 1, the
                                // last row.
                                int y = ((Y - 1 + dy) + theBitmap.Ry) % theBitmap.Ry;

                                // Reading from SrcBmp rather than theBitmap matters because
                                // theBitmap is being overwritten in this same pass.
                                R += SrcBmp.pixels[x, y].R * filter[dx, dy];   
                                G += SrcBmp.pixels[x, y].G * filter[dx, dy];
                                B += SrcBmp.pixels[x, y].B * filter[dx, dy];
                            }
                        }
                        
                        //PROCESS THE PIXEL

                        //find integer pixel values dropping them in a range for the new image
                        int newR = (int)(threshold * R + ibias);
                        int newG = (int)(threshold * G + ibias);
                        int newB = (int)(threshold * B + ibias);
                        // The int cast truncates toward zero before clamping. With gain 1, bias
                        // 128 and a sum of 3·200 − 3·100 = 300, the value is 428 and is clamped to
                        // 255.
                        if (newR < 0) { newR = 0; }
                        else if (newR > 255) { newR = 255; }
                        if (newG < 0) { newG = 0; }
                        else if (newG > 255) { newG = 255; }
                        if (newB < 0) { newB = 0; }
                        else if (newB > 255) { newB = 255; }

                                theBitmap.pixels[X, Y].R = (byte)(newR);
                                theBitmap.pixels[X, Y].G = (byte)(newG);
                                theBitmap.pixels[X, Y].B = (byte)(newB);
                        // Alpha is passed through unfiltered.
                        theBitmap.pixels[X, Y].A = SrcBmp.pixels[X, Y].A;

                    }//next X direction pixel
                }//next Y direction pixel
                 //update to the live stream
                theBitmap.needupdate = true;

                // On first-iteration solves the same bitmap object is output each time; only its
                // pixels change.
                DA.SetData(0, theBitmap);
            }
            catch(InvalidCastException Err)
            {
                // Only cast failures are caught; the warning carries the exception message.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Err.Message.ToString());
            }
        }

        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{6e938e92-dcda-4607-82a6-5ba11a81cad9}");
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon_Bitmap_Emboss;
            }
        }
    }
}
