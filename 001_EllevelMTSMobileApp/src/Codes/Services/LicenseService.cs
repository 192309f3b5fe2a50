/*
 * Fetches connection info from a separate licence server. ApiConnectionAsync gathers the app
 * version, the Android ID, and the device name and version. It sends these with the system and
 * user code in a GET authorised with Basic credentials from RestApi. It then decodes the base64
 * JSON reply into LisansModel and returns the conn_info of the first URL connection whose
 * conn_type is 1. The nested classes describe that payload. createMD5 is a standalone hex-digest
 * helper.
 */
using Ellevel.MTS.MobileApp.Codes.Constants;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Codes.Services
{
    public class LicenseService : ILicenseService
    {
        HttpClient client;
        public KullaniciModel Item { get; private set; }
        public LicenseService()
        {
            client = new HttpClient();
            client.BaseAddress = new Uri(RestApi.License.LicenseUrl);
            // The buffer limit is a hundred times the 256000 bytes used by the other service
            // clients.
            client.MaxResponseContentBufferSize = 25600000;
        }
        /// <summary>
        /// Hashes the ASCII bytes of input, so any non-ASCII character counts as '?'. Each of the
        /// 16 digest bytes is written as two uppercase hex digits, giving a 32-character string;
        /// for example, byte 0x0A is appended as 0A.
        /// </summary>
        public string createMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        public async Task<string> ApiConnectionAsync(string system, string userCode)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            RestApi _restapi = new RestApi();
            VersionAndBuild_Android version = new VersionAndBuild_Android();
            Item = new KullaniciModel();

            // The version comes from the registered IAppVersionAndBuild and the client code from
            // the Android secure ID. dev_info joins device name and OS version with an underscore,
            // so name X and version 11 give X_11.
            var vrs = DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber();
            var client_code = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            var dev_info = DeviceInfo.Name + "_" + DeviceInfo.Version;


            var url = string.Format(RestApi.License.GetConnection, system, userCode, vrs, client_code, dev_info);

            // Basic credentials are user and password joined by a colon, UTF-8 encoded, then
            // base64 encoded.
            var byteArray = Encoding.UTF8.GetBytes(string.Format("{0}:{1}", _restapi.getApiUser(), _restapi.getApiSifre()));
            var basicAuth = Convert.ToBase64String(byteArray);

            // Set on the shared client on every call, replacing any earlier Authorization value.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", basicAuth);
            HttpResponseMessage response = await client.GetAsync(url);

            // Only 200 counts as success. Any other status, including other 2xx codes, reads the
            // body as a JSON string and throws with it. Nothing here catches that exception, so it
            // goes to the caller.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                string message = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                throw new Exception("Lisans Hata , " + message);
            }
            // A success body is a JSON string holding base64 text. The quotes are stripped, the
            // text is decoded to bytes, and those bytes are read as UTF-8 JSON.
            byte[] lisans = Convert.FromBase64String((await response.Content.ReadAsStringAsync()).Replace("\"", ""));

            LisansModel lisans_model = JsonConvert.DeserializeObject<LisansModel>(Encoding.UTF8.GetString(lisans));

            if (lisans_model != null)
            {
                return lisans_model.URL_connections.Where(x => x.conn_type == 1).FirstOrDefault().conn_info;
            }

            return null;
        }

        public class KullaniciModel
        {
            public int Id { get; set; }
            public string sistem { get; set; }
            public string kullaniciKodu { get; set; }
            public string anahtar { get; set; }
            public DateTime credate { get; set; }
            public bool Aktif { get; set; }
            public List<string> baglantilar { get; set; }
        }
        public class ResResult
        {
            public int status { get; set; }
            public string message { get; set; }
            public object data { get; set; }
        }
        public class Connection
        {
            public string Server { get; set; }
            public string InitialDb { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
        }
        public class LisansModel
        {
            public LicenceModel licence;
            public List<LicenceConnectionModel> DB_connections;
            public List<LicenceConnectionModel> URL_connections;

        }
        public class LicenceModel
        {
            public string Sistem { get; set; }
            public long LisansNo { get; set; }
            public long MusteriNo { get; set; }
            public string MusteriAdi { get; set; }
            public string KullaniciAdi { get; set; }
            public bool KullaniciKontrol { get; set; }
            public int KullaniciAdet { get; set; }
            public DateTime LisansBaslamaTarih { get; set; }
            public DateTime LisansBitisTarih { get; set; }
            public DateTime LisansOlusturmaTarih { get; set; }
            public string TokenUsername { get; set; }
            public string TokenPassword { get; set; }

        }
        public class LicenceConnectionModel
        {
            public long id { get; set; }
            public long licence_id { get; set; }
            public string conn_name { get; set; }
            public string conn_info { get; set; }
            /// <summary>
            /// Nullable, so an entry with no type never matches the conn_type == 1 filter in
            /// ApiConnectionAsync.
            /// </summary>
            public byte? conn_type { get; set; }
            public DateTime? crt_date { get; set; }
        }
    }


}
