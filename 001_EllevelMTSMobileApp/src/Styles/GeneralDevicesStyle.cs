using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Styles
{
    /// <summary>
    /// Style dictionary App.LoadStyles merges by screen size; one shared instance is reused.
    /// </summary>
    public class GeneralDevicesStyle : ResourceDictionary
    {
        public static GeneralDevicesStyle SharedInstance { get; } = new GeneralDevicesStyle();
    }
}
