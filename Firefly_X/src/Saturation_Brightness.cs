/*
 * Blends each pixel of a Firefly_Bitmap toward its grey value to set saturation, then scales the
 * result to set brightness. SolveInstance limits the saturation multiplier to 0..1 and fills the
 * reused theBitmap field from the input bitmap. It then writes the adjusted colours into that
 * buffer, taking alpha from the input.
 */
#region Usings
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Firefly_Bridge;
#endregion

namespace Firefly_X
{
    public class Saturation_Brightness : GH_Component
    {
        /// <summary>
        /// Output buffer reused across solutions and edited in place.
        /// </summary>
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        public Saturation_Brightness()
            : base("Brightness and Saturation", "Saturation",
            "Modify the brightness and saturation properties of a Firefly Bitmap.",
            "Firefly", "Vision")
        { }

        #region GH_Component Values
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddNumberParameter("Saturation Multiplier", "S", "Saturation Multiplier.  Note: A multiplier value of 1.0 returns the same color value", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Brightness Multiplier", "B", "Brightness Multiplier.  Note: A multiplier value of 1.0 returns the same brightness value", GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper wrapBitmap = new GH_ObjectWrapper();
            double m_sat = 1.00;
            double m_bri = 1.00;

            //====== GET DATA ======
            if (!DA.GetData(0, ref wrapBitmap)) return;
            if (!DA.GetData(1, ref m_sat)) return;
            if (!DA.GetData(2, ref m_bri)) return;

            // Saturation is limited to 0..1, so the blend below stays between the grey value and
            // the original colour; brightness has no such limit.
            if (m_sat > 1.00)
            {
                m_sat = 1.00;
            }
            else if (m_sat < 0.00)
            {
                m_sat = 0.00;
            }
            // Weight given to the grey value; 1 − m_sat makes the two blend weights sum to 1.
            double s_factor = 1 - m_sat;

            //====== APPLY COLOR MATRIX ======
            try
            {
                Firefly_Bitmap bmp = (Firefly_Bitmap)wrapBitmap.Value;
                // The first iteration copies into the existing buffer; later iterations clone, so
                // earlier outputs keep their own pixels.
                if (theBitmap == null || DA.Iteration > 0)
                {
                    theBitmap = bmp.Clone();
                }
                else
                {
                    bmp.CopyPixelsTo(ref theBitmap);
                }

                // Luminance weights that sum to 1.0, so grey stays within the channel range.
                double rW = 0.3;
                double gW = 0.59;
                double bW = 0.11;

                for (int r = 0; r < theBitmap.Ry; r++)
                {
                    for (int c = 0; c < theBitmap.Rx; c++)
                    {
                        double grey = (((theBitmap.pixels[c, r].R) * rW) + ((theBitmap.pixels[c, r].G) * gW) + ((theBitmap.pixels[c, r].B) * bW));
                        grey = theBitmap.ClampNum(grey, 0, 255);

                        // Example: pixel (200,100,50) gives grey 60 + 59 + 5.5 = 124.5; with S =
                        // 0.5 and B = 1, R = 100 + 62.25 = 162.25, G = 112.25 and B = 87.25,
                        // stored as 162, 112 and 87 because the byte cast truncates.
                        double newR = ((theBitmap.pixels[c, r].R * m_sat) + (grey * s_factor)) * m_bri;
                        newR = theBitmap.ClampNum(newR, 0, 255);
                        double newG = ((theBitmap.pixels[c, r].G * m_sat) + (grey * s_factor)) * m_bri;
                        newG = theBitmap.ClampNum(newG, 0, 255);
                        double newB = ((theBitmap.pixels[c, r].B * m_sat) + (grey * s_factor)) * m_bri;
                        newB = theBitmap.ClampNum(newB, 0, 255);

                        // Grey and all three new channels are computed before any channel of the
                        // pixel is written, so editing theBitmap in place does not disturb the
                        // result.
                        theBitmap.pixels[c, r].R = (byte)newR;
                        theBitmap.pixels[c, r].G = (byte)newG;
                        theBitmap.pixels[c, r].B = (byte)newB;
                        theBitmap.pixels[c, r].A = bmp.pixels[c, r].A;
                    }
                }
                theBitmap.needupdate = true;

                DA.SetData(0, theBitmap);
            }
            catch (InvalidCastException ex)
            {
                // Raised when the Bmp input is not a Firefly_Bitmap; no output is set.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message.ToString());
            }
        }
        #endregion

        #region Additional Component Values
        public override Guid ComponentGuid
        {
            get { return new Guid("{8c361239-6456-48cd-87ec-b2fc65874bf6}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Firefly_X.Properties.Resources.Icon_Bitmap_Saturation4; }
        }
        #endregion
    }
}
