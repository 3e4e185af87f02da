/*
 * One chart sample: a receive time with flame, smoke, temperature and battery values as ints.
 */
using System;

namespace BraveTor.Models
{
    public class ChartDataObject
    {
        public DateTime recv_date { get; set; }
        public int flame { get; set; }
        public int smoke { get; set; }
        public int temper { get; set; }
        public int battery { get; set; }
    }
}
