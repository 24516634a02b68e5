/*
 * Produces one random starting point per vector in the input tree, placed uniformly inside the
 * rectangle given by the X and Y intervals. The points live in a field and are regenerated only on
 * the first solve or when the intervals or the tree's branch and item counts change. Repeated
 * solves with the same inputs therefore return the same points. Only the shape of the vector tree
 * is read; the vector values themselves are not used here.
 */
using System;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Expressions;

using Rhino.Geometry;

using Grasshopper;


namespace Firefly_X
{
    public class Vector_Tracer : GH_Component
    {

        /// <summary>
        /// One generator for the component's lifetime, so each regeneration draws new values.
        /// </summary>
        System.Random rnd = new Random();
        /// <summary>
        /// True until the first solve finishes, which forces the first generation.
        /// </summary>
        bool m_iter = true;

        /// <summary>
        /// Persists across solves; output branches are numbered {0}, {1}, … by position, whatever
        /// the input paths are.
        /// </summary>
        private Grasshopper.DataTree<Point3d> tracepts = new DataTree<Point3d>();

        /// <summary>
        /// Intervals from the previous solve, compared against the new inputs to detect a change.
        /// </summary>
        private Interval pi_x = new Interval();
        private Interval pi_y = new Interval();


        public Vector_Tracer()
            : base("Vector Tracer", "Tracer", "Trace a vector through a field over time.", "Firefly", "Vision")
        {
        }
        


        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddVectorParameter("Vector Field", "V", "Vector Field to Trace", GH_ParamAccess.tree);
            
            Rhino.Geometry.Interval tempX = new Rhino.Geometry.Interval(0.0, 24.0);
            pManager.AddIntervalParameter("X-Interval for Field Lines", "Sx", "Size of gradient field in base-plane X-direction", GH_ParamAccess.item, tempX);
            
            Rhino.Geometry.Interval tempY = new Rhino.Geometry.Interval(0.0, 18.0);
            pManager.AddIntervalParameter("X-Interval for Field Lines", "Sy", "Size of gradient field  in base-plane Y-direction", GH_ParamAccess.item, tempY);

            pManager.AddIntegerParameter("Number of Iterations to Trace", "I", "Number of Iterations to Trace", GH_ParamAccess.item, 10);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Starting Points", "P", "Starting Point", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            GH_Structure<GH_Vector> Vectors = new GH_Structure<GH_Vector>();
            Interval Xinterval = new Interval();
            Interval Yinterval = new Interval();

            if (!DA.GetDataTree<GH_Vector>(0, out Vectors)) { return; }
            if (!DA.GetData<Interval>(1, ref Xinterval)) { return; }
            if (!DA.GetData<Interval>(2, ref Yinterval)) { return; }

            //Only generate points if the interval or the count of vectors has changed, because the otherwise the paths will regenerate every iteration.
            if (m_iter || Xinterval != pi_x || Yinterval != pi_y || tracepts.BranchCount != Vectors.PathCount || tracepts.DataCount != Vectors.DataCount)
            {
                // Clearing first keeps the branch and item counts equal to those of the new tree.
                tracepts.Clear();

                for (int i = 0; i < Vectors.PathCount; i++)
                {
                    GH_Path path = new GH_Path(i);
                    //For every point (ie vector) in the path, create a new starting point in X and Y.
                    for (int j = 0; j < Vectors.get_Branch(i).Count; j++)
                    {
                        // Linear map of a uniform draw in [0,1): with the default 0..24 interval,
                        // a draw of 0.5 gives 12. A reversed interval still yields values between
                        // its ends.
                        double X = Xinterval.T0 + (rnd.NextDouble() * (Xinterval.T1 - Xinterval.T0));
                        double Y = Yinterval.T0 + (rnd.NextDouble() * (Yinterval.T1 - Yinterval.T0));
                        tracepts.Add(new Rhino.Geometry.Point3d(X, Y, 0.0), path);
                    }

                }
            }

            // Stored after every solve, so the next comparison is made against these inputs.
            m_iter = false;
            pi_x = Xinterval;
            pi_y = Yinterval;

            DA.SetDataTree(0, tracepts);
            
        }
        
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{ff96241c-2617-4f9b-a48c-81c81525492d}");
            }
        }
        
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
    }
}
