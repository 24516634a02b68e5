/*
 * Turns a Firefly depth bitmap into a Grasshopper point cloud with one colour per point,
 * optionally thinning it at random. SolveInstance reads the bitmap and a reduction threshold, then
 * walks every pixel row by row. It turns each pixel's stored depth point a quarter turn about the
 * world X axis and appends it, with the pixel's ARGB colour, to two parallel list fields that
 * persist between solves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

using Rhino.Geometry;
using Rhino.DocObjects;

using Firefly_Bridge;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Attributes;
using Microsoft.Kinect;

namespace Firefly_Kinect
{
	public class Depth_To_Point : GH_Component
	{
		//variables
		private System.Collections.Generic.List<Point3d> dpt = new System.Collections.Generic.List<Point3d>();
		private System.Collections.Generic.List<GH_Colour> dpc = new System.Collections.Generic.List<GH_Colour>();
		/// <summary>
		/// A turn of -90 degrees about the world X axis through the origin: (x, y, z) becomes (x,
		/// z, -y), so (1, 2, 3) maps to (1, 3, -2).
		/// </summary>
		private Transform rotatetransform = Transform.Rotation(-Math.PI / 2.0, Vector3d.XAxis, Point3d.Origin);

		public Depth_To_Point() : base("Kinect V1 Depth To Point", "Depth", "Get Points from Kinect Depth Map", "Firefly", "Vision")
		{
		}
		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            // Defaults to 0, so an unconnected threshold keeps every pixel.
            pManager.AddNumberParameter("Random Reduce Points Threshold", "R", "Using a threshold value [0-1], randomly reduce the number of output points", GH_ParamAccess.item, 0);
		}
		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
            pManager.AddPointParameter("Points From Depth Map", "Pt", "Points From Depth Map", GH_ParamAccess.list);
            pManager.AddColourParameter("Point Colors", "C", "Point Colors", GH_ParamAccess.list);
		}
		protected override void SolveInstance(IGH_DataAccess DA)
		{
            GH_ObjectWrapper depthbitmap = new GH_ObjectWrapper();

            double PointReduceFactor = 0;

            if (DA.GetData(0, ref depthbitmap) && DA.GetData(1, ref PointReduceFactor))
            {
                // Clamp to [0, 1] so the comparison below ranges from keeping all pixels to
                // keeping none.
                if (PointReduceFactor < 0)
                {
                    PointReduceFactor = 0;
                }
                else if (PointReduceFactor > 1)
                {
                    PointReduceFactor = 1;
                }

                // Created without a seed on each solve, so the kept subset changes on every
                // recompute, even for the same input.
                Random r = new Random();

				try
				{
					// A non-bitmap input throws here and is reported below, so the lists keep
					// their last contents in that case.
					Firefly_Bitmap FireflyBitmap = (Firefly_Bitmap)depthbitmap.Value;

                    if (FireflyBitmap != null)
                    {
                        dpt.Clear();
                        dpc.Clear();
                    }

					for (int y = 0; y < FireflyBitmap.Ry; y++)
					{
						for (int x = 0; x < FireflyBitmap.Rx; x++)
						{
                            // v is uniform in [0, 1), so keeping pixels where threshold <= v keeps
                            // about (1 - threshold) of them. For example, 0.25 keeps roughly 75%,
                            // 0 keeps all, and 1 keeps none because v never reaches 1.
                            double v = r.NextDouble();

                            if (PointReduceFactor <= v)
                            {
                                Point3d p = FireflyBitmap.pixels[x, y].dp;
                                p.Transform(rotatetransform);
                                dpt.Add(p);
                                dpc.Add(new GH_Colour(Color.FromArgb(FireflyBitmap.pixels[x, y].A, FireflyBitmap.pixels[x, y].R, FireflyBitmap.pixels[x, y].G, FireflyBitmap.pixels[x, y].B)));
                            }
						}
                    }

                    // Outputs are set only when something was kept; an empty result leaves both
                    // outputs empty.
                    if (dpt != null && dpt.Count > 0)
                    {
                        DA.SetDataList(0, dpt);
                    }

                    if (dpc != null && dpc.Count > 0)
                    {
                        DA.SetDataList(1, dpc);
                    }
				}
				catch (InvalidCastException e)
				{
					this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message.ToString());
				}
			}
		}

		//----------------SWITCH DATA---------------\\
		public override Guid ComponentGuid
		{
			// Grasshopper matches saved definitions to this component through this GUID, so it
			// must stay fixed.
			get { return new Guid("{a25aaa8a-7987-46aa-b932-aee986397bc2}"); }
		}
		public override GH_Exposure Exposure
		{
			get { return GH_Exposure.quinary; }
		}

		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Properties.Resources.Icon_Kinect_DepthToPoint;
			}
		}
	}
}
