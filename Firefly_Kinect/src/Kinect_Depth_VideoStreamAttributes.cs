namespace Firefly_Kinect
{
    /// <summary>
    /// The depth stream's tile: the same resizable video tile, fps and pause button as the colour
    /// stream's.
    /// </summary>
    public class Kinect_Depth_VideoStreamAttributes : Kinect_Color_VideoStreamAttributes
    {
        internal Kinect_Depth_VideoStreamAttributes(Kinect_Depth_VideoStream component)
            : base(component)
        {
        }
    }
}
