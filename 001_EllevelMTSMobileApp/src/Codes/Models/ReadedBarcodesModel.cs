/*
 * Scanned barcode entry with a read flag; TextColor starts as "Green".
 */
namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class ReadedBarcodesModel
    {
        public string Barcode { get; set; }
        public string TextColor { get; set; } = "Green";
        public bool IsRead { get; set; }
    }
}
