/*
 * Reverses the pixel order of a Firefly bitmap horizontally, vertically or both, and outputs the
 * result. SolveInstance reads the bitmap and two toggles, fills the reusable theBitmap field from
 * the source, then writes each destination pixel from its mirrored source position. Every pass
 * reads only from the source, so the passes never compound: the last pass that runs alone decides
 * the output. A non-bitmap input becomes a warning instead of an error.
 */
using System;

using Rhino;
using Rhino.Runtime;
using Rhino.Geometry;
using Rhino.DocObjects;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Grasshopper.GUI.Gradient;
using Grasshopper.GUI.Canvas;

using Rhino.Collections;

using Firefly_X;

namespace Firefly_X
{
    public class Flip_Image : GH_Component
    {
        /// <summary>
        /// Buffer kept across solves so the first item can refill existing pixels instead of
        /// allocating a new bitmap; it is also the object passed to the output.
        /// </summary>
        Firefly_Bridge.Firefly_Bitmap theBitmap = new Firefly_Bridge.Firefly_Bitmap();
        /// <summary>
        /// Initializes a new instance of the Flip_Image class.
        /// </summary>
        public Flip_Image()
            : base("Flip Image", "Flip", "Flip or Mirror a Firefly Bitmap.", "Firefly", "Vision")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            // With both inputs left unconnected, these defaults make the component mirror
            // horizontally only.
            pManager.AddBooleanParameter("Flip X", "X", "Flip Image in X axis", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Flip Y", "Y", "Flip Image in Y axis", GH_ParamAccess.item, false);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper gHB_Image = new GH_ObjectWrapper();
            bool mirrorX = false;
            bool mirrorY = false;

            // Any missing input ends the solve without setting an output.
            if (!DA.GetData(0, ref gHB_Image)) return;
            if (!DA.GetData(1, ref mirrorX)) return;
            if (!DA.GetData(2, ref mirrorY)) return;

            try
            {
                // Throws InvalidCastException when the wrapped value is not a Firefly bitmap; the
                // catch below handles it before theBitmap is touched.
                Firefly_Bridge.Firefly_Bitmap bmpSource = (Firefly_Bridge.Firefly_Bitmap)gHB_Image.Value;
                // After the first solve the first item copies the source pixels into the existing
                // buffer rather than allocating a new bitmap.
                if (theBitmap == null || DA.Iteration > 0)
                    theBitmap = bmpSource.Clone();
                else
                    bmpSource.CopyPixelsTo(ref theBitmap);

                // Vertical mirror: destination row y takes source row Ry-1-y, so with Ry = 3, row
                // 0 reads row 2 and row 1 stays where it is. Loop bounds come from theBitmap while
                // indices come from bmpSource, so both must have the same Rx and Ry.
                if (mirrorY)
                {
                    for (int y = 0; y < theBitmap.Ry; y++)
                    {
                        for (int x = 0; x < theBitmap.Rx; x++)
                        {
                            theBitmap.pixels[x, y].R = bmpSource.pixels[x, bmpSource.Ry - 1 - y].R;
                            theBitmap.pixels[x, y].G = bmpSource.pixels[x, bmpSource.Ry - 1 - y].G;
                            theBitmap.pixels[x, y].B = bmpSource.pixels[x, bmpSource.Ry - 1 - y].B;
                            theBitmap.pixels[x, y].A = bmpSource.pixels[x, bmpSource.Ry - 1 - y].A;
                        }
                    }
                }
                // Horizontal mirror, read from the source rather than from the result above, so
                // when both toggles are true this pass replaces the vertical one; with Rx = 4,
                // column 0 reads column 3 and column 3 reads column 0.
                if (mirrorX)
                {
                    for (int y = 0; y < theBitmap.Ry; y++)
                    {
                        for (int x = 0; x < theBitmap.Rx; x++)
                        {
                            theBitmap.pixels[x, y].R = bmpSource.pixels[bmpSource.Rx - 1 - x, y].R;
                            theBitmap.pixels[x, y].G = bmpSource.pixels[bmpSource.Rx - 1 - x, y].G;
                            theBitmap.pixels[x, y].B = bmpSource.pixels[bmpSource.Rx - 1 - x, y].B;
                            theBitmap.pixels[x, y].A = bmpSource.pixels[bmpSource.Rx - 1 - x, y].A;
                        }
                    }
                }

                // Both toggles set: each pixel takes the point-mirrored position, so with Rx = 4
                // and Ry = 3, pixel (0,0) takes (3,2). This is a 180-degree rotation, and it
                // overwrites the results of the two single-axis passes.
                if (mirrorX)
                {
                    if (mirrorY)
                    {
                        for (int y = 0; y < theBitmap.Ry; y++)
                        {
                            for (int x = 0; x < theBitmap.Rx; x++)
                            {
                                theBitmap.pixels[x, y].R = bmpSource.pixels[bmpSource.Rx - 1 - x, bmpSource.Ry - 1 - y].R;
                                theBitmap.pixels[x, y].G = bmpSource.pixels[bmpSource.Rx - 1 - x, bmpSource.Ry - 1 - y].G;
                                theBitmap.pixels[x, y].B = bmpSource.pixels[bmpSource.Rx - 1 - x, bmpSource.Ry - 1 - y].B;
                                theBitmap.pixels[x, y].A = bmpSource.pixels[bmpSource.Rx - 1 - x, bmpSource.Ry - 1 - y].A;
                            }
                        }
                    }
                }

                theBitmap.needupdate = true;
                DA.SetData(0, theBitmap);
            }
            catch(InvalidCastException ex)
            {
                // Only failed casts become a warning here; any other exception goes on to
                // Grasshopper.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message.ToString());
            }
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon_Bitmap_FlipImage;

            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{6c20370b-f24d-4344-ab7e-53a352fde1f6}"); }
        }

        public override GH_Exposure Exposure
        {
            // Places the component in the secondary group of its toolbar panel.
            get { return GH_Exposure.secondary; }
        }
    }
}
