// Stand-in for the lookup service's channel member, as the lookup client library returns it.
using System;

namespace EVBERO.CommissionEngine.DummyData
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
        public bool LanguagePreferenceIsEnglish { get; set; }
    }
}
