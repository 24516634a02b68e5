/*
 * A Grasshopper component that turns the shared Kinect depth frame into a colored mesh and, while
 * its input is true, schedules another solve 20 ms later. On its first solve it caches its
 * document and subscribes to document removal and object deletion; either event can lead to
 * UnregisterEvents, which drops those subscriptions and releases this instance's reference on the
 * KinectManager sensor. Each solve copies camera points, fallback view rays and pixel colors from
 * KinectManager into one mesh kept across solves, then outputs it.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace Firefly.Kinect.V2
{
    /// <summary>
    /// Get sensor meshed data.
    /// </summary>
    public class GetDepthMesh : GH_Component
    {
        GH_Document mydoc;
        public Microsoft.Kinect.KinectSensor kinectSensor;
        /// <summary>
        /// Static, so every instance of this component shares it; UnregisterEvents decrements it
        /// and clamps it at zero.
        /// </summary>
        public static int refcount;
        /// <summary>
        /// Built once and reused, so the frame data must not hold more points than its DWidth times
        /// DHeight vertices.
        /// </summary>
        public Mesh m_Mesh;

        public GetDepthMesh()
          : base("Kinect V2 Mesh Reconstruction", "Mesh Reconstruction", "Returns a reconstructed colored mesh based on the color/depth information from the Kienct sensor.", "Firefly", "Vision")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Start/Stop", "S", "Start or stop returning the mesh data", GH_ParamAccess.item, true);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
        }


        public void UnregisterEvents()
        {
            Instances.DocumentServer.DocumentRemoved -= OnDocRemoved;
            // Reset the cached document...
            if (mydoc != null) mydoc.ObjectsDeleted -= ObjectsDeleted;
            mydoc = null;

            // Only release the manager reference if this instance took one in SolveInstance.
            if (kinectSensor != null)
                KinectManager.RemoveRef();
            kinectSensor = null;

            refcount--;
            if (refcount <= 0) refcount = 0;
        }

        public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
        {
            var activedoc = OnPingDocument();

            // Only unregistered the events if this is the document being closed...
            // If the user closes a different document don't allow this component to die...
            // Check for NULL just in case the activedoc is NULL because already shutting down...
            if (activedoc == null || object.ReferenceEquals(activedoc, doc))
                UnregisterEvents();
        }

        public void ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            if (e.Objects.Contains(this))
                UnregisterEvents();
        }

        private void ScheduleDelegate(GH_Document doc)
        {
            ExpireSolution(false);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A null document means subscriptions are absent, either on first solve or after
            // UnregisterEvents, so they are added again here.
            if (mydoc == null)
            {
                mydoc = OnPingDocument();
                // Find out when a document is removed...
                Instances.DocumentServer.DocumentRemoved += OnDocRemoved;
                // If the user deletes this component from the document we need to destroy the resources
                mydoc.ObjectsDeleted += ObjectsDeleted;
            }

            bool go = true;
            if (!DA.GetData(0, ref go))
                return;

            if (!go)
            {
            }
            else
            {
                // Acquire and AddRef only once per sensor, so repeated solves do not stack
                // references.
                if (kinectSensor == null)
                {
                    kinectSensor = KinectManager.Sensor;
                    if (kinectSensor != null)
                        try
                        {
                            KinectManager.AddRef();
                        }
                        catch (Exception ex)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                        }
                }

                // Schedules another solution to refresh the mesh...
                OnPingDocument().ScheduleSolution(20, ScheduleDelegate);


                // Returning here outputs nothing this solve, but the solve already scheduled above
                // will retry.
                if (!KinectManager.HasDepthData || KinectManager.Sensor == null) return;

                if (m_Mesh == null)
                {
                    // The plane only supplies grid topology; for a width of 4 and height of 3 it
                    // gives 3 by 2 faces and 12 vertices, whose positions the loop overwrites.
                    m_Mesh = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), KinectManager.DWidth - 1, KinectManager.DHeight - 1);
                    m_Mesh.VertexColors.CreateMonotoneMesh(Color.Aqua);
                }

                for (int i = 0; i < KinectManager.CameraPoints.Length; i++)
                {
                    // Y and Z are swapped so the sensor's depth axis becomes Rhino Y and its
                    // vertical axis becomes Rhino Z.
                    var vec = new Vector3d(KinectManager.CameraPoints[i].X, KinectManager.CameraPoints[i].Z, KinectManager.CameraPoints[i].Y);

                    if (vec.IsValid)
                    {
                        m_Mesh.Vertices.SetVertex(i, Point3d.Origin + vec);
                    }
                    else
                    {
                        // Points without valid coordinates are pushed out to depth 8 along their
                        // view ray; a ViewTable entry of (0.5, -0.25) gives (4, 8, -2).
                        vec.X = KinectManager.ViewTable[i].X * 8;
                        vec.Y = 8;
                        vec.Z = KinectManager.ViewTable[i].Y * 8;

                        m_Mesh.Vertices.SetVertex(i, Point3d.Origin + vec);
                    }

                    int cindex = KinectManager.ColorIndex[i];
                    // KColors holds four bytes per color pixel, read as offsets 2, 1 and 0 for
                    // red, green and blue; index 10 reads bytes 42, 41 and 40.
                    m_Mesh.VertexColors.SetColor(i, KinectManager.KColors[cindex * 4 + 2], KinectManager.KColors[cindex * 4 + 1], KinectManager.KColors[cindex * 4]);
                }
                // Vertices moved, so both face and vertex normals are recomputed for shading.
                m_Mesh.FaceNormals.ComputeFaceNormals();
                m_Mesh.Normals.ComputeNormals();
            }
            DA.SetData(0, m_Mesh);
        }

        public override Guid ComponentGuid
        {
            // The fixed GUID identifies this component in saved definitions, so changing it breaks
            // those files.
            get { return new Guid("{8cd7f55f-02a8-4bc6-8508-db9b021f201e}"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => Properties.Resources.Icon_KinectV2_DepthMesh;
    }
}
