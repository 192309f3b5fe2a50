/*
 * Builds a TokenModel whose Access_Token is the Base64 of UTF-8 "tckn:password", the credential
 * format of HTTP Basic authentication; nothing is sent or checked.
 */
using Ellevel.MTS.MobileApp.Codes.Models;
using System;
using System.Text;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    public class TokenService
    {
        public TokenModel GetToken(string tckn, string password)
        {
            var authTextBytes = Encoding.UTF8.GetBytes($"{tckn}:{password}");
            TokenModel token = new TokenModel()
            {
                Access_Token = Convert.ToBase64String(authTextBytes)
            };
            return token;
        }
    }
}
