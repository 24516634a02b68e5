/*
 * Holds the two-space indent that generated setup lines use.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class Fxutils{
        public const string s_tab = "  ";
    }
}
