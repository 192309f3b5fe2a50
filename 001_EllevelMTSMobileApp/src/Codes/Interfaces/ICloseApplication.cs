/*
 * Platform hook that shared code calls to close the app.
 */
namespace Ellevel.MTS.MobileApp.Codes.Interfaces
{
    public interface ICloseApplication
    {
        void CloseApp();
    }
}
