/*
 * Converts a Firefly depth bitmap to points without colours or thinning. SolveInstance copies each
 * pixel's depth point into a 2D array field and turns it a quarter turn about the world X axis. It
 * then outputs the whole grid as one flat point list.
 */
using System;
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
	public class Depth_To_Point_OBSOLETE : GH_Component
	{
		//variables
		private Point3d[,] dpt = new Point3d[160, 120];
		private Transform rotatetransform = Transform.Rotation(-Math.PI / 2.0, Vector3d.XAxis, Point3d.Origin);

		public Depth_To_Point_OBSOLETE() : base("Kinect Depth To Point", "Depth", "Get Points from Kinect Depth Map", "Firefly", "Vision")
		{
		}
		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
		}
		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.Register_PointParam("Points From Depth Map", "Pt", "Points From Depth Map");
		}
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			GH_ObjectWrapper depthbitmap = new GH_ObjectWrapper();

			if (DA.GetData(0, ref depthbitmap))
			{
				try
				{
					Firefly_Bitmap FireflyBitmap = (Firefly_Bitmap)depthbitmap.Value;

					if (this.dpt.GetLength(0) != FireflyBitmap.Rx || this.dpt.GetLength(1) != FireflyBitmap.Ry)
					{
						this.dpt = new Point3d[FireflyBitmap.Rx, FireflyBitmap.Ry];
					}

					for (int y = 0; y < FireflyBitmap.Ry; y++)
					{
						for (int x = 0; x < FireflyBitmap.Rx; x++)
						{
							dpt[x, y] = FireflyBitmap.pixels[x, y].dp;
							// Point3d is a struct and an array element is a variable, so Transform
							// rotates the stored value in place: (x, y, z) becomes (x, z, -y).
							dpt[x, y].Transform(rotatetransform);
						}
					}

					if (dpt != null)
					{
						// A rectangular array enumerates with its last index fastest, so the list
						// runs (0,0), (0,1) … (0,Ry-1), then (1,0). This is column by column,
						// unlike the x-fastest order of Depth_To_Point.
						DA.SetDataList(0, dpt);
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
			get { return new Guid("{8c5987e1-461d-47cb-89c4-d3bcaf1e54a3}"); }
		}
		public override GH_Exposure Exposure
		{
			// Hidden keeps it off the toolbar, while its GUID still lets existing definitions load
			// it.
			get { return GH_Exposure.hidden; }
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
