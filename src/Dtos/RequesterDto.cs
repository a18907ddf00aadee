/*
 * Holds one channel member's payout details: identity, region, class, segment and distributor ids,
 * sales targets and their dates, the MSISDNs and eReload account a payment can go to, and the
 * member's payout method id. GetListRequester fills it field by field from the channel-member
 * lookup.
 */
using System;

namespace EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.OT.Dtos
{
    public class RequesterDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int RegionID { get; set; }
        public int RequesterClassId { get; set; }
        public int DistributerId { get; set; }
        public int SegmentId { get; set; }
        public int ProcessRequesterID { get; set; }
        public int RequesterPayoutId { get; set; }
        public int PostpaidTarget { get; set; }
        public int PrepaidTarget { get; set; }
        public DateTime PrepaidTargetStartDate { get; set; }
        public DateTime PrepaidTargetEndDate { get; set; }
        public string CommissionPrepaidMSISDN { get; set; }
        public string EReloadAccountNumber { get; set; }
        public string RefillMSISDN { get; set; }
        public bool IsMonthlyCommission { get; set; }
        /// <summary>
        /// Starts as true, so a member built without this flag counts as English; GetListRequester
        /// always sets it from the source record.
        /// </summary>
        public bool LanguagePreferenceIsEnglish { get; set; } = true;
    }
}
