/*
 * Drives the media library's shared video player from a file path and turns its frames into one
 * Firefly bitmap kept by the component. While Start is true, each solve restarts the player only
 * if it has stopped or the path changed. The bitmap is rebuilt only when the player reports a new
 * frame, and the bitmap is output on every such solve.
 */
using System;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Drawing;
using System.Web.Script.Serialization;


using Firefly_Bridge;

using C_talvino_media;
using MediaIO = C_talvino_media.MediaIO;


namespace Firefly_X
{
    /// <summary>
    /// Starts a video file through the media library when Start is true, and puts the player's
    /// current frame on the Bmp output.
    /// </summary>
    public class Load_Video_File : GH_Component
    {

        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        /// <summary>
        /// Path last passed to StartVideoFile. It is compared on each solve so the player restarts
        /// when the input path changes, and it is null until the first start.
        /// </summary>
        private string vpath;


        public Load_Video_File()
            : base("Load Video File", "Load Video",
                "Load a video file.",
                "Firefly", "Vision")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            
            pManager.AddTextParameter("File Path", "P", "File Path to Video File", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Start Video", "S", "Start/Stop Video File", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Video Bitmap", "Bmp", "Video Bitmap", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string thePath = null;
            bool StartVideo = false;
         
            if (DA.GetData(0,ref thePath) && DA.GetData(1,ref StartVideo))
            {
                // The file is started once, unless the player stops or the path changes, while a
                // false Start makes no call at all.
                if(StartVideo)
                {
                    // Shared player instance. Its state shows whether a file is still playing and
                    // whether a new frame is waiting.
                    VideoIN thevideo = VideoIN.TheVideoIN;
                    if (!thevideo.IsVideoCapturing || thePath != vpath)
                    {
                        MediaIO.VideoIn.StartVideoFile(thePath);
                        vpath = thePath;
                    }
                    // Without a new frame, the previous frame's bitmap is output again, so solving
                    // faster than the video's frame rate repeats frames.
                    if (thevideo.NeedUpdate)
                    {
                        thevideo.UpdateFrame(true);
                        theBitmap.BuildFromVideo(thevideo);
                    }
                    // The same bitmap object is output on every solve and rebuilt in place.
                    DA.SetData(0, theBitmap);
                }
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{beb630cf-dd36-4a7f-9507-fc7636631999}"); }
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
