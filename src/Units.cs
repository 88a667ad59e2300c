/*
 * Short unit suffix strings for lengths, from micrometres up to inches.
 */
using CommonResource.Utils;

namespace CommonResource
{
    public static class Units
    {
        public const string Micron = "µm";

        public const string Mm = "mm";

        public const string Cm = "cm";

        public const string Inch = "in";
    }
}
