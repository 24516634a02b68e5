/*
 * Grasshopper component that takes one generic input and, when it is a Firefly_Bitmap, stores it
 * and passes the same object to its output. It exposes that bitmap's System.Drawing image through
 * WindowsBitmap so that Bitmap_PainterAttributes, installed by CreateAttributes, can draw it on
 * the canvas. Event handlers drop the stored document reference and detach themselves when the
 * owning document or this component is removed.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using System.Windows.Forms;
using System.Drawing;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using GH_IO;
using System.Drawing.Imaging;

using Firefly_Bridge;

	namespace Firefly_X
	{
		/// <summary>
		/// Description of Bitmap_Painter.
		/// </summary>
		public class Bitmap_Painter : GH_Component
		{
			/// <summary>
			/// Document whose ObjectsDeleted event UnregisterEvents detaches from; it is set back
			/// to null there.
			/// </summary>
			GH_Document mydoc;
			
			/// <summary>
			/// Last bitmap received; it starts empty, is replaced on each solve with data, and
			/// becomes null when the input is not a Firefly_Bitmap.
			/// </summary>
			Firefly_Bitmap theBitmap = new Firefly_Bitmap();
			public Bitmap_Painter()
				: base("Bitmap Painter", "Painter", "Bitmap Painter", "Firefly", "Vision")
			{
			}
		    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		    {
		        pManager.AddGenericParameter("Bitmap To Paint", "Bmp", "Bitmap To Paint", GH_ParamAccess.item);
            }
		    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		    {
		        pManager.AddGenericParameter("Firefly Bitmap", "Bmp", "Firefly Bitmap", GH_ParamAccess.item);
		    }
			public override Guid ComponentGuid
			{
			    get { return new Guid("{721755a4-3b08-401d-bc7c-a1af16d5a5b7}"); }
			}
			
		
			#region IconHandling
			// This method determines the exposure level of the component
			public override GH_Exposure Exposure
			{
				get
				{
					return GH_Exposure.primary;
				}
			}
			// Here is where you can change the image that appears on the component (24x24 pixels)
			protected override System.Drawing.Bitmap Icon
			{
				get
				{
					return Firefly_X.Properties.Resources.Icon_BitmapPaint2;
				}
			}
			#endregion
		    public override void CreateAttributes()
		    {
		        m_attributes = new Bitmap_PainterAttributes(this);
		    }

		#region RHS
		/// <summary>
		/// Appends nothing and does not call the base implementation.
		/// </summary>
		public override bool AppendMenuItems(ToolStripDropDown iMenu)
		{
			return true;
		}
		public void UnregisterEvents()
		{
			// A new delegate for the same method on the same instance compares equal, so this
			// still removes an earlier subscription.
			Instances.DocumentServer.DocumentRemoved -= new GH_DocumentServer.DocumentRemovedEventHandler(OnDocRemoved);
			if (mydoc != null)
			{
				mydoc.ObjectsDeleted -= new GH_Document.ObjectsDeletedEventHandler(ObjectsDeleted);
			}
			mydoc = null;
		}
		
		public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
		{
			GH_Document gH_Document = this.OnPingDocument();
			// A null document means the component belongs to no document; otherwise handlers are
			// dropped only when the removed document is this component's own.
			if (gH_Document == null || object.ReferenceEquals(gH_Document, doc))
			{
				this.UnregisterEvents();
			}
		}
		
		public void ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
		{
			if (e.Objects.Contains(this))
			{
				this.UnregisterEvents();
			}
		}
		#endregion
            public Bitmap WindowsBitmap
            {
                get
                {
                    // Null here makes the attributes' Render show the no-preview icon instead of a
                    // picture.
                    if (theBitmap == null) return null;
                    return theBitmap.Wbitmap;
                }
            }


			protected override void SolveInstance(IGH_DataAccess DA)
			{
				GH_ObjectWrapper bitmap=new GH_ObjectWrapper();
				if (DA.GetData<GH_ObjectWrapper>(0, ref bitmap)) { 
					
					try{
						// The as cast yields null for any other type, so theBitmap becomes null
						// and no output is set for this solve.
						theBitmap = bitmap.Value as Firefly_Bitmap;
					}
					catch(System.InvalidCastException e)
					{
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message.ToString());
					}
                    if (theBitmap != null)
                    {
                        DA.SetData(0, theBitmap);
                    }
				}
			}
		#region READWRITE
		#endregion
		}
	}
