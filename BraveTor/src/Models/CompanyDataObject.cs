/*
 * One company row with a list sequence number, id, company and CEO names, business number, phone
 * and a Bigo text.
 */
namespace BraveTor.Models
{
    public class CompanyDataObject
    {
        public int SequenceNum { get; set; }

        public int id { get; set; }
        public string? CompanyName { get; set; }
        public string? CeoName { get; set; }
        public string? BusinessNumber { get; set; }
        public string? Phone { get; set; }
        public string? Bigo { get; set; }
    }
}
