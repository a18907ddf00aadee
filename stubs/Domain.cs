// Stand-in for the commission engine's domain library: the payout enums.
namespace EVBERO.CommissionEngine.Domain.OT
{
    public enum PaymentStatus
    {
        PendingPayment = 1,
        PaymentCompleted = 2,
        ExceptionDuringPayment = 3,
        InvalidPaymentMethod = 4,
        InvalidPaymentTargetMSISDN = 5,
        InvalidPaymentEReloadAccount = 6,
        PaymentBlocked = 7
    }

    public enum PaymentMethod
    {
        ReloadByStoredValue = 1,
        LMPoints = 2
    }

    public enum DealerPayoutMethod
    {
        PayByPrepaid = 1,
        PayByEReload = 2
    }
}
