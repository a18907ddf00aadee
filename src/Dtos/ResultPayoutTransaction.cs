/*
 * Reports the outcome of one payout attempt. RunAsync collects one per processed transaction and
 * serializes the list to JSON into the plugin result.
 */
using System;

namespace EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.OT.Dtos
{
    public class ResultPayoutTransaction
    {
        public long PayoutTransactionId { get; set; }
        public int IterationNumber { get; set; }
        public string Payload { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public byte PaymentStatusId { get; set; }
        public bool PaymentIsCompleted { get; set; }

        public bool IsSendSMS { get; set; }
        public string SMSMessage { get; set; }
    }
}
