/*
 * Looks up values in a data tree of key/value branches by matching each branch's key against a
 * list of search strings. Each branch is split into a key, taken from its first item when that
 * item holds a string, and values, which are all the items after it. Every criterion is compared
 * with every key, and each match appends that branch's values, so results follow branch order and
 * then criterion order. At the end the list is cut to one item unless all values are requested.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Firefly_X
{
    public class KeyValue_Search : GH_Component
    {
        public KeyValue_Search()
            : base("Key/Value Search", "Search", "Searches the array for a given key and returns the corresponding value if successful.", "Firefly", "Networking")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access hands the whole structure to a single solve, so the branches are walked
            // by index here instead of being matched up item by item by Grasshopper.
            pManager.AddGenericParameter("Array to Search", "A", "The array to search. Elements should be composed in a data tree with N-number of branches. Each branch should contain exactly two items where the first item represents the key and the second item represents the value", GH_ParamAccess.tree);
            pManager.AddTextParameter("Search Criterion ", "S", "The search criterion.", GH_ParamAccess.list);
            // False by default, so keys compare with OrdinalIgnoreCase and a criterion of "Color"
            // matches a key of "color".
            pManager.AddBooleanParameter("Case Sensitive", "C", "If this parameter is set to true, then the function will search for identical elements in the array.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Return All Values", "R", "Return all values. If this parameter is set to false, then the function will only return the first matching value", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Value", "V", "Corresponding value for the search criterion.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_ObjectWrapper> inputs = new GH_Structure<GH_ObjectWrapper>();
            List<GH_ObjectWrapper> criterion = new List<GH_ObjectWrapper>();
            bool caseSensitive = false;
            bool returnAll = false;

            if (!DA.GetDataTree(0, out inputs)) return;
            if (!DA.GetDataList(1, criterion)) return;
            if (!DA.GetData(2, ref caseSensitive)) return;
            if (!DA.GetData(3, ref returnAll)) return;

            List<GH_ObjectWrapper> results = new List<GH_ObjectWrapper>();
            // Each branch is one key/value pair. Key and values are reset per branch so nothing
            // carries over between pairs.
            for (int a = 0; a < inputs.PathCount; a++)
            {
                List<GH_ObjectWrapper> branch = inputs.Branches[a];
                string key = "";
                System.Collections.Generic.List<GH_ObjectWrapper> val = new System.Collections.Generic.List<GH_ObjectWrapper>();
                int branchInputs = 0;
                foreach (GH_ObjectWrapper obj in branch)
                {
                    try
                    {
                        // The post-increment tests the old count, so only the first item of a
                        // branch is taken as the key and every later item, however many, becomes a
                        // value.
                        if (branchInputs++ == 0)
                        {
                            string keyText = obj.Value as string;
                            // A first item that holds no string leaves the key unchanged and is
                            // not added to the values either.
                            if (keyText != null)
                                key = keyText;
                        }
                        else
                            val.Add(obj);
                    }
                    catch (InvalidCastException ex)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message.ToString());
                    }
                }

                // A criterion whose value is not a string compares as null and never matches. A
                // match gives the branch's values.
                foreach (GH_ObjectWrapper obj in criterion)
                {
                    // A criterion listed twice matches twice and adds the branch's values twice.
                    // Example: branches {color, red} and {size, L} with criteria COLOR and size,
                    // case-insensitive, give red then L, and with R false only red is left.
                    if (string.Equals(key, obj.Value as string, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                        results.AddRange(val);
                }
            }
            // Without R only the first matching value is returned.
            if (!returnAll && results.Count > 1) results.RemoveRange(1, results.Count - 1);
            // When nothing matched, an empty list is set.
            DA.SetDataList(0, results);
        }
        /// <summary>
        /// Grasshopper identifies saved instances of this component by this ID, so changing it
        /// breaks existing files.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{f806f366-3831-4406-92de-e907ebcd9e4c}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }
    }
}
