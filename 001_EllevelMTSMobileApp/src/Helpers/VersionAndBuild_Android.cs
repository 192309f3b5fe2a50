/*
 * Reads, through the IAppVersionAndBuild interface, the installed app's version name and version
 * code from the Android package manager. It also reads the hardware address of the first Wi-Fi or
 * Ethernet network interface.
 */
using System;
using System.Net.NetworkInformation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using Ellevel.MTS.MobileApp.Helpers;

namespace Ellevel.MTS.MobileApp.Helpers
{
    public class VersionAndBuild_Android : IAppVersionAndBuild
    {
        PackageInfo _appInfo;
        public string GetVersionNumber()
        {
            var context = Android.App.Application.Context;
            _appInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            string version = _appInfo.VersionName;
            return version;
        }

        public string GetBuildNumber()
        {
            var context = Android.App.Application.Context;
            _appInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            // VersionCode is an integer, returned here as its decimal text.
            string build = _appInfo.VersionCode.ToString();
            return build;
        }

        public string GetDeviceMacAddress()
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                    adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    var addressBytes = adapter.GetPhysicalAddress().GetAddressBytes();
                    // BitConverter.ToString writes the bytes as hyphen-separated uppercase hex, so
                    // bytes 00, 1A, 2B give 00-1A-2B. A matching adapter with no address yields an
                    // empty string, not NoMac.
                    return BitConverter.ToString(addressBytes);
                }
            }

            return "NoMac";
        }
    }
}
