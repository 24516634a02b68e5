/*
 * Applies a user-defined 3x3 convolution to a Firefly bitmap inside Grasshopper. SolveInstance
 * reads the kernel (or an identity kernel when none is given), the scale factor, the offset and
 * the absolute-value switch. For every pixel it sums the kernel-weighted R, G and B of its 3x3
 * neighbourhood from the input, then scales, offsets and clamps the sums to 0..255 and writes them
 * into a separate output bitmap kept in a field. Neighbours past an edge wrap around to the
 * opposite side, and the event handlers detach this component from document-removal and
 * object-deletion events.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using System.Drawing;
using Firefly_Bridge;
using Grasshopper.Kernel.Types;
using Firefly_X.Properties;
using Rhino.Geometry;

namespace Firefly_X
{
    public class Convolver_Matrix : GH_Component
    {
        private GH_Document mydoc;
        /// <summary>
        /// Output bitmap kept between solutions: on the first iteration it receives the input's
        /// pixels, and later iterations replace it with a fresh clone.
        /// </summary>
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        /// <summary>
        /// Kernel entries copied from the input list in order, with m_11 as the centre weight; m_sf
        /// and m_off hold the last scale factor and offset read.
        /// </summary>
        public int m_00;
        public int m_01;
        public int m_02;
        public int m_10;
        public int m_11 = 1;
        public int m_12;
        public int m_20;
        public int m_21;
        public int m_22;
        public double m_sf = 1d;
        public int m_off;

        /// <summary>
        /// Identity kernel used when no matrix is supplied: with the default Sf of 1 and Of of 0,
        /// each pixel's colour comes out unchanged.
        /// </summary>
        private int[] def = new int[] { 0, 0, 0, 0, 1, 0, 0, 0, 0 };
        public Convolver_Matrix()
          : base("Convolution Filter", "Convolver", "Create your own filter based on a 3x3 convolution matrix (kernel).", "Firefly", "Vision")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddIntegerParameter("3x3 Convolution Matrix", "M", "A 3x3 Convolution Matrix", GH_ParamAccess.list);
            pManager[1].Optional = true;
            pManager.AddNumberParameter("Scale Factor", "Sf", "Matrix scale factor", GH_ParamAccess.item, 1d);
            pManager.AddIntegerParameter("Pixel Offset", "Of", "Pixel Offset (0.0 to 255.0)", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Enable Absolute Value", "Abs", "Enable absolute value for pixel mapping", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }
        
        public override Guid ComponentGuid
        {
            get { return new Guid("{7fd1a39c-4090-489a-a1bd-c7bdf9b07e75}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Icon_Bitmap_Convolution3;
            }
        }

        public override void CreateAttributes()
        {
            this.m_attributes = new Convolver_Attributes(this);
        }

        public void UnregisterEvents()
        {
            Grasshopper.Instances.DocumentServer.DocumentRemoved -= new GH_DocumentServer.DocumentRemovedEventHandler(this.OnDocRemoved);
            // mydoc may already be null, so the ObjectsDeleted handler is only removed when a
            // document is held.
            if (this.mydoc != null)
                this.mydoc.ObjectsDeleted -= new GH_Document.ObjectsDeletedEventHandler(this.ObjectsDeleted);
            this.mydoc = null;
        }

        public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
        {
            GH_Document document = this.OnPingDocument();
            // Unregisters when the removed document is this component's own, or when the component
            // no longer belongs to any document.
            if (document != null && !object.ReferenceEquals(document, doc))
                return;
            this.UnregisterEvents();
        }

        public void ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            if (!e.Objects.Contains(this))
                return;
            this.UnregisterEvents();
        }

        #region Convolution Matrix

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper bmp = new GH_ObjectWrapper();
            List<int> m_kernel = new List<int>();
            bool m_abs = false;

            // Input 1 is optional, so an empty or missing matrix falls back to the identity
            // kernel; a list of any length other than nine is rejected below.
            if (!DA.GetDataList(1, m_kernel)) m_kernel.AddRange(def);
            if (DA.GetData(0, ref bmp) && DA.GetData(2, ref this.m_sf) && DA.GetData(3, ref this.m_off) && DA.GetData(4, ref m_abs))
            {
                if (m_kernel.Count != 9)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough elements. A convolution matrix has to have exactly 9 elements in the list (3x3).");
                    return;
                }

                // Convert the matrix to work on
                this.m_00 = m_kernel[0];
                this.m_01 = m_kernel[1];
                this.m_02 = m_kernel[2];
                this.m_10 = m_kernel[3];
                this.m_11 = m_kernel[4];
                this.m_12 = m_kernel[5];
                this.m_20 = m_kernel[6];
                this.m_21 = m_kernel[7];
                this.m_22 = m_kernel[8];

                // Check the input values
                if (this.m_sf < 0.0) this.m_sf = 0.0;
                if (this.m_off < 0.0) this.m_off = 0;
                else if (this.m_off > 255.0) this.m_off = 255;

                // Copy scaling factor and offset into local variables
                double sf = this.m_sf;
                double off = this.m_off;

                // Create kernel
                double[,] k = new double[,] { { this.m_00, this.m_01, this.m_02 }, { this.m_10, this.m_11, this.m_12 }, { this.m_20, this.m_21, this.m_22 } };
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
                        // ... or simply copy the pixels to the already existing one
                        tmpBitmap.CopyPixelsTo(ref theBitmap);
                    }

                    // Apply the filter for each pixel in x and y direction
                    for (int py = 0; py < theBitmap.Ry; ++py)
                    {
                        for (int px = 0; px < theBitmap.Rx; ++px)
                        {
                            // We use doubles to avoid any overflows resulting from precision issues
                            double r = 0,
                                 g = 0,
                                 b = 0;
                            // Apply kernel to get new r, g, and b
                            for (int i = 0; i < 3; i++)
                            {
                                for (int j = 0; j < 3; j++)
                                {
                                    // Relative pixel position with respect to the kernel in x- and y-direction
                                    int rpx = (px - 1 + i + theBitmap.Rx) % theBitmap.Rx;
                                    int rpy = (py - 1 + j + theBitmap.Ry) % theBitmap.Ry;
                                    // Get the current pixels
                                    r += tmpBitmap.pixels[rpx, rpy].R * k[i, j];
                                    g += tmpBitmap.pixels[rpx, rpy].G * k[i, j];
                                    b += tmpBitmap.pixels[rpx, rpy].B * k[i, j];
                                }
                            }
                            // Check for absolute values
                            if (m_abs)
                            {
                                r = Math.Abs(r);
                                g = Math.Abs(g);
                                b = Math.Abs(b);
                            }
                            // Scale and move colors according to the scaling factor and the offset
                            // Also clamp the results since the result might be higher than 255 or lower than 0
                            int sr = Math.Min(Math.Max((int)(sf * r + off), 0), 255);
                            int sg = Math.Min(Math.Max((int)(sf * g + off), 0), 255);
                            int sb = Math.Min(Math.Max((int)(sf * b + off), 0), 255);

                            // Get new pixel color and store it into the image
                            theBitmap.pixels[px, py].R = (byte)sr;
                            theBitmap.pixels[px, py].G = (byte)sg;
                            theBitmap.pixels[px, py].B = (byte)sb;
                            // Alpha is copied from the input pixel without filtering.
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
    }
}
