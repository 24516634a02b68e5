/*
 * Reports, for each Rhino object id given, whether that object is currently selected in the active
 * Rhino document. Ids are looked up one at a time and the answers are collected in input order, so
 * the output list matches the input list item for item. Selection is read only when the component
 * solves.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Drawing;

using System.Windows.Forms;
using System.Runtime.InteropServices;

using Firefly_Bridge;


namespace Firefly_X
{
    public class IsGeometrySelected : GH_Component
    {

        public IsGeometrySelected()
            : base("Is Geometry Selected", "Selected",
                "Test whether or not some Rhino geometry is selected. Note: This component requires the use of the GH_Timer component (Params/Special/Timer).",
                "Firefly", "Utility")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Rhino Geometry (GUID) to Test", "ID", "Rhino Geometry (GUID) to Test", GH_ParamAccess.list);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Result", "R", "Result", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Guid> theFileNames = new List<Guid>();
            List<bool> theData = new List<bool>();


            if (DA.GetDataList(0, theFileNames))
            {

                // Look up each object in the Rhino Document
                for (int i = 0; i < theFileNames.Count; i++)
                {

                    // Searches the active document's object table; an id that is not in it gives
                    // null.
                    RhinoObject rhO = Rhino.RhinoDoc.ActiveDoc.Objects.Find(theFileNames[i]);

                    // An id that is not found counts as not selected, so every id keeps its result.
                    if (rhO == null)
                        theData.Add(false);
                    else
                    {
                        bool selected = false;

                        // IsSelected(false) does not check sub-object selection. Any nonzero
                        // result counts as selected.
                        if (rhO.IsSelected(false) == 0)
                            selected = false;
                        else
                            selected = true;

                        theData.Add(selected);

                    }
                }

                // The list is output even when no id was found, in which case every entry is
                // false.
                DA.SetDataList(0, theData);


            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{76f59f12-efa7-47c4-a8a1-559b0f08b98b}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.senary;
            }
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.Icon_IsGeometrySelected; }
        }
    }
}
