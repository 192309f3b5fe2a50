/*
 * Document attached to a task through Task_Id, carrying its image as a Base64 string.
 */
namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class DocumentModel : BaseModel
    {
        public string Base64StringImage { get; set; }
        public decimal Type { get; set; }
        public string Name { get; set; }
        public long Task_Id { get; set; }
        public string DocNumber { get; set; }
    }
}
