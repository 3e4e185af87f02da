/*
 * Integer levels counting up from Site 0 through Building, Floor and Area to Gateway 4, with Admin
 * set apart at 99.
 */
namespace BraveTor.Commons
{
    internal class AreaLevel
    {
        public static readonly int Site = 0;
        public static readonly int Building = Site + 1;
        public static readonly int Floor = Building + 1;
        public static readonly int Area = Floor + 1;
        public static readonly int Gateway = Area + 1;
        public static readonly int Admin = 99;
    }
}
