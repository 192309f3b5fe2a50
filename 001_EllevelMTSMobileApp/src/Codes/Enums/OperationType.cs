/*
 * Tells delivery from collection, with each value stored in a single byte.
 */
namespace Ellevel.MTS.MobileApp.Codes.Enums
{
    public enum OperationType : byte
    {
        Delivery = 0,
        Collection = 1
    }
}
