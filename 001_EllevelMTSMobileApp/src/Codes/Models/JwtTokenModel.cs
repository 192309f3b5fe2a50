/*
 * Mirrors an OAuth 2.0 token response: access token, type and lifetime, or error code and
 * description.
 */
namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class JwtTokenModel
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string error { get; set; }
        public string error_description { get; set; }
    }
}
