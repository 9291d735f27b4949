using Newtonsoft.Json;

namespace LanveTro.App.Security
{
    /// <summary>
    /// Lowercase property names match the OAuth JSON field names directly.
    /// </summary>
    public class TokenErrorResponse
    {
        /// <summary>
        /// The OAuth protocol 'error' code.
        /// </summary>
        public string error { get; set; }

        /// <summary>
        /// The 'error_description' code.
        /// </summary>
        public string error_description { get; set; }
    }
}
