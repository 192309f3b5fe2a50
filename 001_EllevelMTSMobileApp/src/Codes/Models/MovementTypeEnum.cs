namespace Ellevel.MTS.MobileApp.Codes.Models
{
    /// <summary>
    /// Vehicle log movement types; 0 to 6 are written as numbers by the pages, cancel follows them.
    /// </summary>
    public enum MovementTypeEnum
    {
        IsemriIptal = 7
    }
}
