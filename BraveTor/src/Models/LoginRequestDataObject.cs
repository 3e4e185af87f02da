namespace BraveTor.Models {
    /// <summary>
    /// Body of the login calls. The property names are the JSON keys the server reads.
    /// </summary>
    public class LoginRequestDataObject {
        public string id { get; set; }
        public string pw { get; set; }
        public string fingerprint { get; set; }
    }
}
