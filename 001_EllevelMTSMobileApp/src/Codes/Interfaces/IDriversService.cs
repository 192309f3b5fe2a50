/*
 * Empty interface; it sets no contract for driver service implementations.
 */
namespace Ellevel.MTS.MobileApp.Codes.Interfaces
{
    public interface IDriversService
    {
    }
}
