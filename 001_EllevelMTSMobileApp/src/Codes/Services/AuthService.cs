/*
 * Requests a JWT from the REST API. GetToken sends the credentials and fixed device details as
 * request headers, puts a form-encoded grant type in the body, and turns the JSON reply into a
 * JwtTokenModel.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Codes.Models;
using Newtonsoft.Json;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    public class AuthService : IAuthService
    {
        /// <summary>
        /// Each service instance has one client, fixed to RestApi.Url. A response over 256000 bytes
        /// fails while it is being buffered, which lands in the catch below and gives a null
        /// result.
        /// </summary>
        readonly HttpClient client;

        public AuthService()
        {
            client = new System.Net.Http.HttpClient()
            {
                BaseAddress = new System.Uri(RestApi.Url),
                MaxResponseContentBufferSize = 256000
            };
        }
        public async Task<JwtTokenModel> GetToken(string username, string password)
        {
            var uri = RestApi.Token.GetTokenUrl;

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Headers.Add("sistem", "EllevelWM_MTS_MOBILE");
            request.Headers.Add("licenceUser", "YOUR_LICENCE_USER");
            request.Headers.Add("deviceID", "DVC1");
            request.Headers.Add("deviceName", "DVC1");
            request.Headers.Add("username", username);
            request.Headers.Add("password", password);
            request.Headers.Add("version", "1.1");

            //header token yerine , body content olarak grant_type gönderilmelidir.
            request.Content = new StringContent("grant_type=password", Encoding.UTF8, "application/x-www-form-urlencoded");
            try
            {
                HttpResponseMessage response = await client.SendAsync(request);

                // A 400 reply is deserialized the same way as a success. The caller then gets a
                // JwtTokenModel built from the error body and has to look at its fields to tell a
                // refusal from a token.
                if (response.IsSuccessStatusCode)
                {
                    JwtTokenModel items = JsonConvert.DeserializeObject<JwtTokenModel>(await response.Content.ReadAsStringAsync());
                    return items;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    JwtTokenModel items = JsonConvert.DeserializeObject<JwtTokenModel>(await response.Content.ReadAsStringAsync());
                    return items;
                }
                else
                {
                    // Any other status, such as 401 or 500, gives null, as does any exception
                    // thrown while sending or reading.
                    return null;
                }
            }
            catch (Exception)
            {

                return null;
            }
        }
    }
}
