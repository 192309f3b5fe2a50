/*
 * Platform hook that reports the app's version number as text.
 */
namespace Ellevel.MTS.MobileApp.Codes.Interfaces
{
    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();
    }
}
