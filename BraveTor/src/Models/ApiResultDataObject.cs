/*
 * Carries a success flag, an optional message and a boolean result for one API call.
 */
namespace BraveTor.Models {
    public class ApiResultDataObject {
        public bool success { get; set; }
        public string? message { get; set; }
        public bool result { get; set; }
    }
}
