/*
 * Common base for record models: a numeric Id, an IsDeleted flag, and optional created, updated
 * and deleted timestamps with user ids.
 */
using Ellevel.MTS.MobileApp.Codes.Interfaces;
using System;

namespace Ellevel.MTS.MobileApp.Codes.Models
{
    public class BaseModel : IModel
    {
        public long Id { get; set; }
        public DateTime? CreatedAt { get; set; }
        public long? CreatedBy { get; set; }
        public DateTime? DeletedAt { get; set; }
        public long? DeletedBy { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public long? UpdatedBy { get; set; }
    }
}
