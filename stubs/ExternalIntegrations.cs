// Stand-ins for the external services: the payout gateway, the SMS service and the lookup service.
// They pay, send and look up nothing; they print what they would do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace EVBERO.CommissionEngine.ExternalIntegrations
{
    public static class PayoutIntegration
    {
        /// <summary>
        /// Refuses an empty dealer code or an amount that is not a positive number in the current
        /// culture; otherwise returns a reference for the payout.
        /// </summary>
        public static Task<string> CommissionPayout(string dealerCode, string amount, string schemaName)
        {
            if (string.IsNullOrEmpty(dealerCode))
                throw new ArgumentException("Dealer code is empty", nameof(dealerCode));
            if (!double.TryParse(amount, NumberStyles.Float, CultureInfo.CurrentCulture, out double value) || value <= 0)
                throw new ArgumentException("Amount is not a positive number: " + amount, nameof(amount));

            Console.WriteLine($"Payout gateway: paid {amount} to dealer {dealerCode} for schema {schemaName}");
            return Task.FromResult(Guid.NewGuid().ToString("N"));
        }
    }

    public static class NotificationIntegration
    {
        public static Task<bool> SendSMS(string dealerCode, double amount, string date, int notificationID)
        {
            Console.WriteLine($"SMS {notificationID} to dealer {dealerCode}: commission {amount} of {date}");
            return Task.FromResult(true);
        }
    }

    public static class LopkupsIntegration
    {
        public static Task<List<DummyData.RequesterDto>> GetChannelMembers()
        {
            return Task.FromResult(new List<DummyData.RequesterDto>());
        }
    }
}
