/*
 * Body that LoginService posts, carrying the configured secret key alongside the user's
 * credentials.
 */
using Newtonsoft.Json;

namespace LanveTro.App.Security
{
    public class TokenRequest
    {
        public string DebtorNumber { get; set; }
        public int SequenceNumber { get; set; }
        public string Password { get; set; }
        public string Secret { get; set; }
    }
}
