/*
 * Recolours the pixels of a Firefly_Bitmap whose channels all lie near a find colour. Each such
 * pixel moves to a replace colour and keeps its offset from the find colour. SolveInstance reads
 * the bitmap, the two colours and a threshold, and fills the reused theBitmap field from the
 * input. It then edits theBitmap in place, reading alpha from the untouched input. The Reverse
 * Fill menu item toggles Rev_Fill and re-runs the solution; when set, matching pixels keep their
 * source colour and every other pixel gets the shift instead.
 */
#region Usings
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Firefly_Bridge;
using GH_IO.Serialization;
#endregion

namespace Firefly_X
{
    public class Replace_Color : GH_Component
    {
        /// <summary>
        /// Output buffer kept between solutions; SolveInstance either copies the input's pixels
        /// into it or replaces it with a fresh clone, then edits it in place and outputs it.
        /// </summary>
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        /// <summary>
        /// Backing field for Rev_Fill; false selects the normal fill, true the reversed one.
        /// </summary>
        public bool m_rev_fill;

        public Replace_Color()
            : base("Replace Color", "Replace",
            "Replace a color in a Firefly Bitmap.",
            "Firefly", "Vision")
        { }

        #region GH_Component Values
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddColourParameter("Color to Find", "Cf", "Color to find in a Firefly Bitmap", GH_ParamAccess.item);
            pManager.AddColourParameter("Color to Replace", "Cr", "Color to replace in a Firefly Bitmap", GH_ParamAccess.item);
            // The threshold defaults to 0.25; SolveInstance turns it into a per-channel tolerance
            // of thres × 127.5, truncated to an int.
            pManager.AddNumberParameter("Threshold", "T", "Threshold (0.0 to 1.0)", GH_ParamAccess.item, 0.25);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }

        /// <summary>
        /// Gets and Sets the Reverse Fill property of the Replace Color component
        /// </summary>
        public bool Rev_Fill
        {
            get { return m_rev_fill; }
            set { m_rev_fill = value; }
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            AppendStateMenuItems(menu);
        }

        internal void AppendStateMenuItems(System.Windows.Forms.ToolStripDropDown iMenu)
        {
            // The menu entry shows a check mark while Rev_Fill is true, and clicking it calls
            // Menu_Clicked.
            Menu_AppendItem(iMenu, "Reverse Fill", Menu_Clicked, true, Rev_Fill);
        }

        private void Menu_Clicked(Object sender, EventArgs e)
        {
            this.Rev_Fill = !this.Rev_Fill;
            // Expiring the solution makes SolveInstance run again, so the output follows the new
            // fill mode at once.
            this.ExpireSolution(true);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper wrapBitmap = new GH_ObjectWrapper();
            GH_Colour Cf = new GH_Colour();
            GH_Colour Cr = new GH_Colour();
            double thres = 0.000000;

            //====== GET DATA ======
            if (!DA.GetData(0, ref wrapBitmap)) return;
            if (!DA.GetData(1, ref Cf)) return;
            if (!DA.GetData(2, ref Cr)) return;
            if (!DA.GetData(3, ref thres)) return;
            // Per-channel tolerance: the default 0.25 gives 0.25 × 255 × 0.5 = 31.875, truncated
            // to 31, so a channel matches when it lies within ±31 of the find colour; a threshold
            // of 1.0 gives 127.
            int t = (int)(thres * 255 * 0.5);

            try
            {
                Firefly_Bitmap bmp = (Firefly_Bitmap)wrapBitmap.Value;
                // The first iteration reuses the existing buffer through CopyPixelsTo; later
                // iterations of the same solution get a new clone, so bitmaps already output for
                // earlier items are not overwritten.
                if (theBitmap == null || DA.Iteration > 0)
                {
                    theBitmap = bmp.Clone();
                }
                else
                {
                    bmp.CopyPixelsTo(ref theBitmap);
                }

                int r, ng, b, d, k, e, f, u, l, n, o, p, g, m, q;
                if (!(Rev_Fill))
                {
                    for (r = 0; r < theBitmap.Ry; r++)
                    {
                        for (ng = 0; ng < theBitmap.Rx; ng++)
                        {
                            // A pixel matches only when R, G and B are each within ±t of the find
                            // colour; the three nested checks act as one AND.
                            if (theBitmap.pixels[ng, r].R >= Cf.Value.R - t && theBitmap.pixels[ng, r].R <= Cf.Value.R + t)
                            {
                                if (theBitmap.pixels[ng, r].G >= Cf.Value.G - t && theBitmap.pixels[ng, r].G <= Cf.Value.G + t)
                                {
                                    if (theBitmap.pixels[ng, r].B >= Cf.Value.B - t && theBitmap.pixels[ng, r].B <= Cf.Value.B + t)
                                    {
                                        // The replacement keeps the pixel's offset from the find
                                        // colour: with find (200,0,0), replace (0,100,200) and
                                        // pixel (210,5,3), the offsets 10, 5 and 3 give
                                        // (10,105,203).
                                        b = theBitmap.pixels[ng, r].R - Cf.Value.R;
                                        d = Cr.Value.R + b;
                                        k = theBitmap.pixels[ng, r].G - Cf.Value.G;
                                        e = Cr.Value.G + k;
                                        f = theBitmap.pixels[ng, r].B - Cf.Value.B;
                                        u = Cr.Value.B + f;

                                        // Adding an offset can push a channel below 0 or above
                                        // 255, so each value goes through ClampNum with those
                                        // bounds before the byte cast.
                                        d = theBitmap.ClampNum(d, 0, 255);
                                        e = theBitmap.ClampNum(e, 0, 255);
                                        u = theBitmap.ClampNum(u, 0, 255);

                                        theBitmap.pixels[ng, r].R = (byte)d;
                                        theBitmap.pixels[ng, r].G = (byte)e;
                                        theBitmap.pixels[ng, r].B = (byte)u;
                                        // Alpha comes from the unmodified input pixel.
                                        theBitmap.pixels[ng, r].A = bmp.pixels[ng, r].A;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reverse fill swaps the roles: matching pixels take their source colour and
                    // skip ahead, while every non-matching pixel receives the same offset shift as
                    // the normal fill.
                    for (l = 0; l < theBitmap.Ry; l++)
                    {
                        for (n = 0; n < theBitmap.Rx; n++)
                        {
                            if (theBitmap.pixels[n, l].R >= Cf.Value.R - t && theBitmap.pixels[n, l].R <= Cf.Value.R + t)
                            {
                                if (theBitmap.pixels[n, l].G >= Cf.Value.G - t && theBitmap.pixels[n, l].G <= Cf.Value.G + t)
                                {
                                    if (theBitmap.pixels[n, l].B >= Cf.Value.B - t && theBitmap.pixels[n, l].B <= Cf.Value.B + t)
                                    {
                                        theBitmap.pixels[n, l].R = bmp.pixels[n, l].R;
                                        theBitmap.pixels[n, l].G = bmp.pixels[n, l].G;
                                        theBitmap.pixels[n, l].B = bmp.pixels[n, l].B;
                                        theBitmap.pixels[n, l].A = bmp.pixels[n, l].A;
                                        continue;
                                    }
                                }
                            }

                            // Pixels far from the find colour have large offsets, so these sums
                            // can land outside 0..255 and depend on the ClampNum calls below.
                            o = theBitmap.pixels[n, l].R - Cf.Value.R;
                            p = Cr.Value.R + o;
                            g = theBitmap.pixels[n, l].G - Cf.Value.G;
                            m = Cr.Value.G + g;
                            q = theBitmap.pixels[n, l].B - Cf.Value.B;
                            r = Cr.Value.B + q;

                            p = theBitmap.ClampNum(p, 0, 255);
                            m = theBitmap.ClampNum(m, 0, 255);
                            r = theBitmap.ClampNum(r, 0, 255);

                            theBitmap.pixels[n, l].R = (byte)p;
                            theBitmap.pixels[n, l].G = (byte)m;
                            theBitmap.pixels[n, l].B = (byte)r;
                            theBitmap.pixels[n, l].A = bmp.pixels[n, l].A;
                        }
                    }
                }

                // needupdate is set after every pixel has been written and before the bitmap is
                // output.
                theBitmap.needupdate = true;
                DA.SetData(0, theBitmap);
            }
            catch (InvalidCastException ex)
            {
                // Reached when the Bmp input holds something other than a Firefly_Bitmap; the
                // warning is shown and no output is set.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message.ToString());
            }
        }
        #endregion

        #region Additional Component Values
        public override Guid ComponentGuid
        {
            get { return new Guid("{645a2817-7176-4523-b5d4-2bbfea2edf7c}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Firefly_X.Properties.Resources.Icon_Bitmap_ReplaceColor; }
        }
        #endregion
    }
}
