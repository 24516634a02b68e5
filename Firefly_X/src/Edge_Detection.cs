using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Firefly_Bridge;
using Firefly_X.Properties;

namespace Firefly_X
{
    /// <summary>
    /// Marks edges by convolving with a difference kernel, taking the absolute value, and scaling
    /// by the threshold.
    /// </summary>
    public class Edge_Detection : GH_Component
    {
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        public Edge_Detection()
            : base("Edge Detection", "Edge", 
                    "Find edges in a Firefly Bitmap.",
                    "Firefly", "Vision")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddNumberParameter("Threshold", "T", "Threshold", GH_ParamAccess.item, 1d);
            pManager.AddIntegerParameter("Edge Selection", "E", "[0]: Horizontal Edges Only \n" + "[1]: Vertical Edges Only \n" + "[2]: All Edges", GH_ParamAccess.item, 2);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }

        #region Edge detection
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper bmp = new GH_ObjectWrapper();
            // holds the threshold
            double T = 0d;
            // toggle the edge selection: 0: Horizontal-Edges only, 1: Vertical-Edges only, 2: all Edges
            int edgeSelection = 0;

            if (DA.GetData(0, ref bmp) && DA.GetData(1, ref T) && DA.GetData(2, ref edgeSelection))
            {
                // Check for proper threshold value
                if (T < 0)
                    T = 0;
                // Out-of-range selections snap to the nearest valid one, 0 or 2.
                if (edgeSelection < 0) edgeSelection = 0;
                else if (edgeSelection > 2) edgeSelection = 2;

                // The threshold acts as a scale factor, not a cut-off. With T = 1 the output is
                // the absolute difference, clamped to 255.
                double sf = T;
                double off = 0;

                // This is our convolution kernel to get all 3 edge components
                double[,] k = new double[,] { { 0, 1, 0 }, { 1, 0, -1 }, { 0, -1, 0 } };
                // With x as the first kernel index, selection 1 subtracts the right neighbour from
                // the left and selection 0 subtracts the lower row from the upper. The all-edges
                // kernel adds both into one sum, so opposite differences can cancel: +50 and -50
                // give 0.
                if (edgeSelection == 1)
                {
                    k = new double[,] { { 0, 1, 0 }, { 0, 0, 0 }, { 0, -1, 0 } };
                }
                else if (edgeSelection == 0)
                {
                    k = new double[,] { { 0, 0, 0 }, { 1, 0, -1 }, { 0, 0, 0 } };
                }

                try
                {
                    // Get Bitmap from bmp
                    Firefly_Bitmap tmpBitmap = (Firefly_Bitmap)bmp.Value;

                    // Clone the bitmap ...
                    if (theBitmap == null || DA.Iteration > 0)
                    {
                        theBitmap = tmpBitmap.Clone();
                    }
                    else
                    {
                        // ... or simply copy the pixels to the already existing bitmap in theBitmap
                        tmpBitmap.CopyPixelsTo(ref theBitmap);
                    }

                    // Apply the filter for each pixel in x and y direction
                    for (int py = 0; py < theBitmap.Ry; ++py)
                    {
                        // Reads come from tmpBitmap, so results never feed back into neighbouring
                        // pixels.
                        for (int px = 0; px < theBitmap.Rx; ++px)
                        {
                            // We use doubles to avoid any overflows resulting from precision issues
                            double r = 0,
                                 g = 0,
                                 b = 0;
                            // Calculate the new r, g, and b for the current pixel using the convolution kernel
                            for (int i = 0; i < 3; i++)
                            {
                                for (int j = 0; j < 3; j++)
                                {
                                    // Relative pixel position with respect to the kernel in x- and y-direction
                                    int rpx = (px - 1 + i + theBitmap.Rx) % theBitmap.Rx;
                                    // Neighbours wrap, so pixels on one border are compared with
                                    // pixels on the opposite border.
                                    int rpy = (py - 1 + j + theBitmap.Ry) % theBitmap.Ry;
                                    // Get the current pixels
                                    r += tmpBitmap.pixels[rpx, rpy].R * k[i, j];
                                    g += tmpBitmap.pixels[rpx, rpy].G * k[i, j];
                                    b += tmpBitmap.pixels[rpx, rpy].B * k[i, j];
                                }
                            }

                            // A dark-to-light edge and a light-to-dark edge come out equally
                            // bright.
                            r = Math.Abs(r);
                            g = Math.Abs(g);
                            b = Math.Abs(b);
                            // Scale and move colors according to the threshold T and the offset off
                            // Also clamp the results since the result might be higher than 255 or lower than 0
                            int sr = Math.Min(Math.Max((int)(sf * r + off), 0), 255);
                            // For example, a difference of 50 with T = 2 gives 100, and a
                            // difference of 200 gives 255.
                            int sg = Math.Min(Math.Max((int)(sf * g + off), 0), 255);
                            int sb = Math.Min(Math.Max((int)(sf * b + off), 0), 255);

                            // Get new pixel color and store it into the image
                            theBitmap.pixels[px, py].R = (byte)sr;
                            theBitmap.pixels[px, py].G = (byte)sg;
                            theBitmap.pixels[px, py].B = (byte)sb;
                            // Alpha passes through unchanged.
                            theBitmap.pixels[px, py].A = tmpBitmap.pixels[px, py].A;
                        }
                    }
                    theBitmap.needupdate = true;
                    DA.SetData(0, theBitmap);
                }
                catch (InvalidCastException e)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message.ToString());
                }
            }
        }
        #endregion

        public override Guid ComponentGuid
        {
            get { return new Guid("{c1f73106-e777-4ce2-90a3-6dd1a298d668}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Icon_Bitmap_EdgeDetection2;
            }
        }
    }
}
