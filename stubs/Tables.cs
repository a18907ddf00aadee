// Stand-in for the persistence library's table rows.
using System;
using System.Collections.Generic;
using EVBERO.CommissionEngine.Common.DataContract;
using Newtonsoft.Json;

namespace EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data
{
    public class PayoutTransaction
    {
        public long ID { get; set; }
        public byte PaymentStatusId { get; set; }
        public DateTime CreatedDate { get; set; }
        public long CycleTransactionID { get; set; }
        public CommissionTransaction CommissionTransaction { get; set; }
        public string DealerCode { get; set; }
        public double Amount { get; set; }
        public int? SchemaID { get; set; }
        /// <summary>
        /// Filled from the Schemas table by SchemaID, never stored in the payout's row.
        /// </summary>
        [JsonIgnore]
        public Schema Schema { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public string Payload { get; set; }
        public string SalesPersonCode { get; set; }
    }

    public class CycleTransaction
    {
        public long ID { get; set; }
        public DateTime? RunDateTime { get; set; }
    }

    public class Schema
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int PaymentMethod { get; set; }
        public int NotificationID { get; set; }
    }

    public class CommissionTransaction
    {
        public List<EvaluationResult> EvaluationResults { get; set; }
    }

    public class EvaluationResult
    {
        public string UpdatedBy { get; set; }
    }

    public class Log
    {
        public string Source { get; set; }
        public LogType LogType { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
    }
}
