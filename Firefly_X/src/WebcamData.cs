/*
 * A class with a single public VideoInputSource field and an empty constructor.
 */
namespace Firefly_X
{
    public class WebcamData
    {
        public VideoInputSource Source;

        public WebcamData()
        {

        }
    }
}
