/*
 * Blends each incoming Firefly Bitmap into a running per-pixel average, so moving content leaves
 * fading trails, like a long photographic exposure. The component keeps its state between solves:
 * three double arrays hold the averaged red, green and blue values, and one output bitmap is
 * rewritten in place each time. On every solve the stored value is scaled by the threshold and the
 * new pixel is added, scaled by one minus the threshold. If the input size changes, the arrays are
 * rebuilt at zero and the history is lost.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System.Drawing;
using Firefly_Bridge;

namespace Firefly_X
{
    public class Additive_Exposure : GH_Component
    {
        // PIXEL Stuff
        double[,] r;
        /// <summary>
        /// Together with r above, these hold the running channel averages as doubles across solves,
        /// so fractional parts are not lost to byte rounding between frames; they are indexed [x,
        /// y] like pixels.
        /// </summary>
        double[,] g;
        double[,] b;


        /// <summary>
        /// The output bitmap is reused across solves and the same instance is set on the output
        /// each time.
        /// </summary>
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();


        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Additive_Exposure()
            : base("Exposure (Accumulative)", "Exposure", "Temporally add color information to a Firefly Bitmap.", "Firefly", "Vision")
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddNumberParameter("Exposure Threshold", "T", "Exposure Amount", GH_ParamAccess.item, .9);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Grasshopper.Kernel.Types.GH_ObjectWrapper ghc_bitmap = new GH_ObjectWrapper();
            double exposure_threshold = 0f;

            if (DA.GetData(0, ref ghc_bitmap) && DA.GetData(1, ref exposure_threshold))
            {
                // The threshold is clamped to [0, .995]. At 1 the new-frame weight would be zero,
                // so the image would never change; .995 still lets each frame add 0.5%.
                if (exposure_threshold >= .995) { exposure_threshold = .995; }
                else if (exposure_threshold < 0) { exposure_threshold = 0; }
                // This is the weight of the current frame. Threshold and weight always sum to 1,
                // so a steady input converges to its own colour.
                double opposite_threshold = (1 - exposure_threshold);

                try
                {
                    // If the wrapped value is not a Firefly_Bitmap, this cast throws the
                    // InvalidCastException that is handled below.
                    Firefly_Bitmap inputBitmap = (Firefly_Bitmap)ghc_bitmap.Value;

                    // Initialize.
                    if (theBitmap == null) { theBitmap = inputBitmap.Clone(); }
                    if (theBitmap.Rx != inputBitmap.Rx || theBitmap.Ry != inputBitmap.Ry) { theBitmap.SetSize(inputBitmap.Rx,inputBitmap.Ry); }
                    if (r == null) { r = new double[inputBitmap.Rx, inputBitmap.Ry]; }
                    if (g == null) { g = new double[inputBitmap.Rx, inputBitmap.Ry]; }
                    if (b == null) { b = new double[inputBitmap.Rx, inputBitmap.Ry]; }

                    // Check for size
                    if (r.GetLength(0) != inputBitmap.Rx || r.GetLength(1) != inputBitmap.Ry) { r = new double[inputBitmap.Rx, inputBitmap.Ry]; }
                    // Whenever the input size differs, each array is reallocated at zero, so the
                    // average restarts from black.
                    if (g.GetLength(0) != inputBitmap.Rx || g.GetLength(1) != inputBitmap.Ry) { g = new double[inputBitmap.Rx, inputBitmap.Ry]; }
                    if (b.GetLength(0) != inputBitmap.Rx || b.GetLength(1) != inputBitmap.Ry) { b = new double[inputBitmap.Rx, inputBitmap.Ry]; }

                    // Treat as Bitmap
                    for (int j = 0; j < theBitmap.Ry; j++)
                    {
                        for (int i = 0; i < theBitmap.Rx; i++)
                        {
                            // Worked example with threshold .9: stored 100 and input R 200 give
                            // 100*.9 + 200*.1 = 110.
                            r[i, j] = r[i, j] * exposure_threshold;
                            g[i, j] = g[i, j] * exposure_threshold;
                            b[i, j] = b[i, j] * exposure_threshold;

                            r[i, j] = r[i, j] + (inputBitmap.pixels[i, j].R * opposite_threshold);
                            g[i, j] = g[i, j] + (inputBitmap.pixels[i, j].G * opposite_threshold);
                            b[i, j] = b[i, j] + (inputBitmap.pixels[i, j].B * opposite_threshold);

                            // Values are clamped before the byte casts below, which truncate, so
                            // 110.9 becomes 110.
                            if (r[i, j] < 0) { r[i, j] = 0; }
                            else if (r[i, j] > 255) { r[i, j] = 255; }

                            if (g[i, j] < 0) { g[i, j] = 0; }
                            else if (g[i, j] > 255) { g[i, j] = 255; }

                            if (b[i, j] < 0) { b[i, j] = 0; }
                            else if (b[i, j] > 255) { b[i, j] = 255; }

                            theBitmap.pixels[i, j].R = (byte)r[i, j];
                            theBitmap.pixels[i, j].G = (byte)g[i, j];
                            theBitmap.pixels[i, j].B = (byte)b[i, j];
                            // Alpha is not averaged; it is copied straight from the current frame.
                            theBitmap.pixels[i, j].A = inputBitmap.pixels[i, j].A;
                        }
                    }

                    // Compute Grad.
                    theBitmap.ComputeGradient();

                    // Data was modified, so we need an update.
                    theBitmap.needupdate = true;
                    DA.SetData(0, theBitmap);
                }
                catch (InvalidCastException ex2)
                {
                    // Only cast failures are reported, as a warning, and no output is set on that
                    // solve.
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex2.Message.ToString());
                }
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{b602fc0f-a65c-422e-b1cf-d524cc998e00}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        // Use own icon
        protected override System.Drawing.Bitmap Icon
        {
            get { return Firefly_X.Properties.Resources.Icon_Bitmap_Exposure_Accumulative2; }
        }
    }
}
