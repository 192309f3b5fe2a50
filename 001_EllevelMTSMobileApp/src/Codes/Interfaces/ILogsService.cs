/*
 * Sends one log entry; it returns void, so callers cannot await it.
 */
namespace Ellevel.MTS.MobileApp.Codes.Interfaces
{
    public interface ILogsService
    {
        void AddLogAsync(string operation, string message, bool isError, string documentNo = null);
    }
}
