/*
 * Holds an access token string and an integer Expires_In value.
 */
namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class TokenModel
    {
        public string Access_Token { get; set; }
        public int Expires_In { get; set; }
    }
}
