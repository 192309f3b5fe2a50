// Stand-in of App Center's start and install id, and of its Push module (named at start only).
using System;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }

        /// <summary>The install id is made once per data folder and kept there.</summary>
        public static Task<Guid?> GetInstallIdAsync()
        {
            var text = StandIn.Phone.ReadFile("appcenter_install_id");
            if (text == null)
            {
                text = Guid.NewGuid().ToString();
                StandIn.Phone.WriteFile("appcenter_install_id", text);
            }
            return Task.FromResult<Guid?>(Guid.Parse(text));
        }
    }
}

namespace Microsoft.AppCenter.Push
{
    public static class Push
    {
    }
}
