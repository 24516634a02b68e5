/*
 * Grasshopper component that unpacks a Firefly_Bitmap, passed in as a generic object, into four
 * per-channel integer lists plus its x and y resolution.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using Rhino.Geometry;

using Firefly_Bridge;
using System.Drawing;

namespace Firefly_X
{
    public class Bitmap_Decompose : GH_Component
    {
        public Bitmap_Decompose()
            : base("Bitmap Decompose", "Decompose", "Decompose a bitmap into its constituent channels", "Firefly", "Vision")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Decompose", "Bmp", "Firefly Bitmap To Decompose", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Red Channel", "R", "Red Channel", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Green Channel", "G", "Green Channel", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Blue Channel", "B", "Blue Channel", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Alpha Channel", "A", "Alpha Channel", GH_ParamAccess.list);
            pManager.AddIntegerParameter("X-Resolution", "Rx", "Resolution in the x-axis", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Y-Resolution", "Ry", "Resolution in the y-axis", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper bitm = new GH_ObjectWrapper();

            if (DA.GetData<GH_ObjectWrapper>(0, ref bitm))
            {
                try
                {
                    // A value that is not a Firefly_Bitmap throws InvalidCastException, which is
                    // reported as a warning and leaves all outputs unset.
                    Firefly_Bitmap bitmap = (Firefly_Bitmap)bitm.Value;

                    List<int> r = new List<int>();
                    List<int> g = new List<int>();
                    List<int> b = new List<int>();
                    List<int> a = new List<int>();

                    int resx = bitmap.Rx;
                    int resy = bitmap.Ry;

                    // Pixels are read row by row, so pixel (x, y) sits at index y * Rx + x in each
                    // list; with Rx 3, pixel (1, 2) is at index 7. Each list has Rx * Ry entries.
                    for (int y = 0; y < bitmap.Ry; ++y)
                    {
                        for (int x = 0; x < bitmap.Rx; ++x)
                        {
                            r.Add(bitmap.pixels[x, y].R);
                            g.Add(bitmap.pixels[x, y].G);
                            b.Add(bitmap.pixels[x, y].B);
                            a.Add(bitmap.pixels[x, y].A);
                        }
                    }

                    DA.SetDataList(0, r);
                    DA.SetDataList(1, g);
                    DA.SetDataList(2, b);
                    DA.SetDataList(3, a);

                    // The resolution outputs let a consumer cut the flat lists back into rows of
                    // Rx entries.
                    DA.SetData(4, resx);
                    DA.SetData(5, resy);

                }
                catch (InvalidCastException e)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message.ToString());
                }
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{7708ad0c-0507-4b55-8674-6b6a067d1e74}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Firefly_X.Properties.Resources.Icon_Bitmap_Decompose; }
        }
    }
}
