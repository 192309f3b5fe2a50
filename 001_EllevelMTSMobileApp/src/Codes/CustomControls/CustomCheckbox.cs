using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Codes.CustomControls
{
    /// <summary>
    /// The check box of the stop page: IsChecked and CheckedChanged come from Forms' CheckBox.
    /// </summary>
    public class CustomCheckbox : CheckBox
    {
    }
}
