using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Styles
{
    /// <summary>
    /// Style dictionary App.LoadStyles merges by screen size; one shared instance is reused.
    /// </summary>
    public class SmallDevicesStyle : ResourceDictionary
    {
        public static SmallDevicesStyle SharedInstance { get; } = new SmallDevicesStyle();
    }
}
