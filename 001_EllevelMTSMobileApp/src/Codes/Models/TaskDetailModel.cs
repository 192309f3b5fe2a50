/*
 * Item of a task, linked through Task_Id, with Sku data, lot codes, Sip_miktar and Teslim_miktar
 * as decimals, box codes, a missing-detail reason, and display fields such as a Xamarin.Forms
 * BackColor and a button label.
 */
using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class TaskDetailModel : BaseModel
    {
        /// <summary>
        /// Redeclares Id and hides BaseModel.Id, so code holding the object as BaseModel reads a
        /// separate value.
        /// </summary>
        public long Id { get; set; }
        public long Task_Id { get; set; }
        public string Kalem_no { get; set; }
        public string Sku { get; set; }
        public string Sku_tanim { get; set; }
        public int Index { get; set; }
        public string Lot1 { get; set; }
        public string Lot2 { get; set; }
        public string Lot3 { get; set; }
        public decimal Sip_miktar { get; set; }
        public long MissingDetail_ReasonId { get; set; }
        public string MissingDetail_ReasonDesc { get; set; }
        public string Sku_barcode { get; set; }
        public Color BackColor { get; set; }
        public string Koli_no { get; set; }
        public string Koli_barkod { get; set; }
        public decimal Teslim_miktar { get; set; }
        public int Status { get; set; }
        public bool ShowIcon { get; set; }
        public string Label_ButtonSkuDelivery { get; set; }
    }
}
