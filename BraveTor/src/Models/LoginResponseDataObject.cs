namespace BraveTor.Models {
    /// <summary>
    /// Reply of the login calls: success and message describe the call, token is the JWT and user
    /// the account that logged in.
    /// </summary>
    public class LoginResponseDataObject {
        public bool success { get; set; }
        public string? message { get; set; }
        public string? token { get; set; }
        public LoginUserDataObject? user { get; set; }
    }
}
