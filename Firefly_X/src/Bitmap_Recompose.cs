using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using System.Windows.Forms;
using System.Drawing;

using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;


using Firefly_Bridge;

		namespace Firefly_X
		{
	#region Bitmap_Recompose
	/// <summary>
	/// Description of Bitmap_Recompose.
	/// </summary>
	public class Bitmap_Recompose : GH_Component
	{
		// This is the bitmap that is in the component
		Firefly_Bitmap theBitmap = new Firefly_Bitmap();
		public Bitmap_Recompose()
			: base("Bitmap Recompose", "Recompose", "Recompose a bitmap from its constituent channels", "Firefly", "Vision")
		{
		}

		#region REG
		// This method registers the input parameters with Grasshopper
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddIntegerParameter("Red Channel", "R", "Red Channel", GH_ParamAccess.list);
			pManager.AddIntegerParameter("Green Channel", "G", "Green Channel", GH_ParamAccess.list);
			pManager.AddIntegerParameter("Blue Channel", "B", "Blue Channel", GH_ParamAccess.list);
			pManager.AddIntegerParameter("Alpha Channel", "A", "Alpha Channel", GH_ParamAccess.list);

			pManager.AddIntegerParameter("X-Resolution", "Rx", "Resolution in the x-axis", GH_ParamAccess.item);
			pManager.AddIntegerParameter("Y-Resolution", "Ry", "Resolution in the y-axis", GH_ParamAccess.item);
		}

		// This method registers the output parameters with Grasshopper
		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("Recomposed Bitmap", "Bmp", "Recomposed Bitmap", GH_ParamAccess.item);
		}
		// The SolveInstance of the component This is where the magic happens!
		#endregion
		#region SI
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// These are the input variables in a list
			List<int> R = new List<int>();
			List<int> G = new List<int>();
			List<int> B = new List<int>();
			List<int> A = new List<int>();
			// A zero or negative resolution makes the pixel loops run zero times.
			int Rx = 0;
			int Ry = 0;
			

			// This first if statement collects the inputs
			
			if (DA.GetDataList<int>(0, R) && DA.GetDataList<int>(1, G) && DA.GetDataList<int>(2, B) && DA.GetDataList<int>(3, A) && DA.GetData<int>(4, ref Rx) && DA.GetData<int>(5, ref Ry))
			{
				try
				{	

					// The same instance is reused and resized on every solve; each further item of a
					// solve gets its own, so earlier items keep their pixels.
					if (theBitmap == null || DA.Iteration > 0)
					{
						theBitmap = new Firefly_Bitmap();
					}
					//resize the bitmap.
					theBitmap.SetSize(Rx,Ry);
					// update the pixel
					// This loops through the Red, Green, Blue, and Alpha channels; missing values are set to 0
					for (int y = 0; y < Ry; y++)
					{
						for (int x = 0; x < Rx; x++)
						{
							// The lists are read row by row: pixel (x, y) takes item y * Rx + x,
							// so with Rx = 4, pixel (1, 2) reads item 9. A short list leaves the
							// remaining pixels at 0, and extra items are ignored.
							if (R.Count <= y * Rx + x)
							{
								theBitmap.pixels[x, y].R = 0;
							}
							else
							{
								// The byte cast keeps only the low 8 bits in an unchecked context:
								// 256 becomes 0, 300 becomes 44 and -1 becomes 255.
								theBitmap.pixels[x, y].R = (byte)R[y * Rx + x];
							}
							
							if (G.Count <= y * Rx + x)
							{
								theBitmap.pixels[x, y].G = 0;
							}
							else
							{
								theBitmap.pixels[x, y].G = (byte)G[y * Rx + x];
							}
							
							if (B.Count <= y * Rx + x)
							{
								theBitmap.pixels[x, y].B = 0;
							}
							else
							{
								theBitmap.pixels[x, y].B = (byte)B[y * Rx + x];
							}
							
							if (A.Count <= y * Rx + x)
							{
								// A missing alpha value makes that pixel fully transparent, even
								// if its colour values were given.
								theBitmap.pixels[x, y].A = 0;
							}
							else
							{
								theBitmap.pixels[x, y].A = (byte)A[y * Rx + x];
							}

						}
					}
					// This flag is set only after every pixel has been written.
					theBitmap.needupdate = true;
					DA.SetData(0, theBitmap);
				}
				catch (System.InvalidCastException ex)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message.ToString());
				}
			}
			
		}
		#endregion

		#region ICON
		public override Guid ComponentGuid
		{
		    get { return new Guid("{60e881ed-2316-4204-b921-336f727f61c0}"); }
		}
		
		public override GH_Exposure Exposure
		{
			get
			{
				return GH_Exposure.secondary;
			}
		}
		// Here is where you can change the image that appears on the component (24x24 pixels)
		protected override Bitmap Icon
		{
			get
			{
				return Firefly_X.Properties.Resources.Icon_Bitmap_Recompose;
			}
		}
		#endregion
		#region READWRITE
		#endregion
	}
	#endregion
		}
