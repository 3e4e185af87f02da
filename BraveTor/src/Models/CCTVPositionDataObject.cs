/*
 * Holds a single integer angle.
 */
namespace BraveTor.Models
{
    class CCTVPositionDataObject
    {
        public int angle { get; set; }
    }
}
