/*
 * Menu entry: id, name, icon, and visibility flags for its box view and row.
 */
namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class MenuModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public bool BoxViewVisibility { get; set; }
        public bool RowVisibility { get; set; }
    }
}
