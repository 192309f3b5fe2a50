/*
 * Parameter row with snake_case names as they stand, an integer parametre_deger, and non-nullable
 * credate and upddate, which stay DateTime.MinValue when the JSON omits them.
 */
using System;

namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class SysParameterModel
    {
        public long id { get; set; }
        public string parametre_kod { get; set; }
        public string parametre_tip { get; set; }
        public string sirket_kod { get; set; }
        public int branch_id { get; set; }
        public string hareket_kod { get; set; }
        public int parametre_deger { get; set; }
        public string aciklama { get; set; }
        public DateTime credate { get; set; }
        public DateTime upddate { get; set; }
    }
}
