/*
 * Streams live audio from SoundIn into Grasshopper as 198 note-band volumes plus the peak
 * frequency and peak note. The first solve records the owning document, hooks its deletion events
 * and increments a static count shared by all instances. Each solve starts listening if needed,
 * takes a sample, fills the public NoteBand list that Note_Band_Attributes graphs, and schedules
 * another solve 5 ms later, so the component keeps re-solving. Deleting the component or removing
 * its document unhooks the events and decrements the count, and listening stops once the count
 * reaches zero.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using C_talvino_media.MediaIO;

namespace Firefly_X
{
    public class Note_Band : GH_Component
    {
        #region members

        /// <summary>
        /// Public so the attributes class can draw it; it is cleared and refilled only while
        /// SoundIn is listening, and otherwise keeps its last values.
        /// </summary>
        public List<double> NoteBand = new List<double>();

        GH_Document mydoc;

        /// <summary>
        /// Shared by every instance so the single SoundIn input is stopped only when the last
        /// counted instance unregisters.
        /// </summary>
        public static int soundin_count;
        public double PeakFreq;
        public double PeakNote;

        #endregion members

        #region constructors

        public Note_Band()
            : base("Frequency Spectrum", "Spectrum", "Map the incoming frequency spectrum", "Firefly", "Audio")
        {
        }

        #endregion constructors

        #region registration

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Note Volume", "V", "Note Volume", GH_ParamAccess.item);
            pManager.AddNumberParameter("Peak Frequency", "F", "Peak Frequency", GH_ParamAccess.item);
            pManager.AddNumberParameter("Peak Note", "N", "Peak Note", GH_ParamAccess.item);
        }

        #endregion registration

        #region attributes

        public override void CreateAttributes()
        {
            m_attributes = new Note_Band_Attributes(this);
        }

        #endregion attributes

        #region RMB menu

        public override bool AppendMenuItems(System.Windows.Forms.ToolStripDropDown iMenu)
        {
            // Returns true without adding any menu items.
            return true;
        }

        #endregion RMB menu

        #region events cleanup

        /// <summary>
        /// Counterpart of the hook-up in SolveInstance; the count is floored at zero so it cannot
        /// go negative.
        /// </summary>
        public void UnregisterEvents()
        {
            Grasshopper.Instances.DocumentServer.DocumentRemoved -= OnDocRemoved;
            if (mydoc != null)
            {
                mydoc.ObjectsDeleted -= ObjectsDeleted;
            }
            mydoc = null;

            soundin_count--;
            if (soundin_count <= 0)
            {
                soundin_count = 0;
                SoundIn.Stop();
            }
        }

        public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
        {
            // A null document means this component no longer belongs to any document, so it
            // unregisters as well.
            GH_Document gh_doc = OnPingDocument();
            if (gh_doc == null || object.ReferenceEquals(gh_doc, doc))
            {
                UnregisterEvents();
            }
        }

        public void ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            if (e.Objects.Contains(this))
            {
                UnregisterEvents();
            }
        }

        #endregion events cleanup

        #region solution

        void ScheduleDelegate(GH_Document doc)
        {
            // Expires without recomputing immediately; the scheduled solution then runs
            // SolveInstance again.
            ExpireSolution(false);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Events are hooked, and this instance counted, on the first solve.
            if (mydoc == null)
            {
                // mydoc doubles as the already-hooked flag; UnregisterEvents sets it back to null.
                mydoc = OnPingDocument();
                Grasshopper.Instances.DocumentServer.DocumentRemoved += new GH_DocumentServer.DocumentRemovedEventHandler(OnDocRemoved);
                mydoc.ObjectsDeleted += new GH_Document.ObjectsDeletedEventHandler(ObjectsDeleted);
                soundin_count++;
            }

            if (!SoundIn.Listening)
            {
                SoundIn.Start();
            }

            if (SoundIn.Listening)
            {
                NoteBand.Clear();

                SoundIn.GetLatestSample();
                // Bands are one unit wide and centred on 2 through 199, from [1.5, 2.5] to [198.5,
                // 199.5], giving 198 values.
                for (int i = 2; i < 200; i++)
                {
                    NoteBand.Add(SoundIn.NoteBandVolume(i - 0.5, i + 0.5));
                }

                PeakFreq = SoundIn.PeakFrequencyHz;
                PeakNote = SoundIn.PeakNote;
            }

            // Output 0 stays unset until a sample has been taken, while the peak outputs still
            // report their last values, or zero before the first sample.
            if (NoteBand.Count > 0)
            {
                DA.SetDataList(0, NoteBand);
            }
            DA.SetData(1, PeakFreq);
            DA.SetData(2, PeakNote);

            // Requesting a new solution 5 ms out on every solve keeps the component polling the
            // audio while it stays in a document.
            OnPingDocument().ScheduleSolution(5, ScheduleDelegate);
        }

        #endregion solution




        #region properties

        public override Guid ComponentGuid
        {
            get { return new Guid("{ae7f8f23-f56a-48b4-97b3-c4f920ce7ff5}"); }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Firefly_X.Properties.Resources.Icon_Note_Band_Volume;
            }
        }

        #endregion properties
    }
}
