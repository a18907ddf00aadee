/*
 * Each test writes a fresh JSON database to its own temporary file, runs the payout plug-in on it,
 * and then checks two things: the result bag the plug-in hands back and the rows saved to the
 * file. Payout builds the rows, and RunAsync writes them with two cycles and one schema before
 * starting the plug-in. Entries reads the processed payouts from the result bag, and Stored
 * re-reads one saved row from disk. FailingPayoutUpdates wraps the file store so that only payout
 * updates throw. This lets a test reach the case where the gateway has paid but the write fails.
 * xUnit creates a new instance per test, so each test gets its own file, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;
using EVBERO.CommissionEngine.Persistence.OT;
using EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.OT;
using EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.OT.Dtos;
using EVBERO.PluginHost.Common.DataContract;
using EVBERO.PluginHost.Common.DataContract.Adapter;
using EVBERO.PluginHost.Common.DataContract.Plugin;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.OT.Tests
{
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file with a unique name; RunAsync overwrites it before
        /// the store reads it.
        /// </summary>
        private readonly string path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(this.path);
        }

        /// <summary>
        /// Every row gets Amount 12.5, schema 1 and Payload "earlier error", so a row the plug-in
        /// rewrote (Payload cleared) can be told apart from one it left alone. The status is cast
        /// to byte to match the PaymentStatusId column.
        /// </summary>
        private static object Payout(long id, PaymentStatus status, DateTime createdDate, long cycle = 1, string dealerCode = "D100")
        {
            return new { ID = id, PaymentStatusId = (byte)status, CreatedDate = createdDate, CycleTransactionID = cycle, DealerCode = dealerCode, Amount = 12.5, SchemaID = 1, Payload = "earlier error" };
        }

        /// <summary>
        /// The database with a payout update that throws, as when the store fails after the gateway paid.
        /// </summary>
        private class FailingPayoutUpdates : IUnitOfWork, IPayoutTransactionRepository
        {
            private readonly JsonFileUnitOfWork store;

            public FailingPayoutUpdates(JsonFileUnitOfWork store)
            {
                this.store = store;
            }

            /// <summary>
            /// Only payout reads and updates go through this wrapper; cycles, schemas and logs go
            /// straight to the file store, so the run still finds its cycle and schema and still
            /// logs.
            /// </summary>
            public IPayoutTransactionRepository PayoutTransactions => this;
            public ICycleTransactionRepository CycleTransactions => this.store;
            public ISchemaRepository Schemas => this.store;
            public ILogRepository Logs => this.store;

            public Task CompleteAsync()
            {
                return this.store.CompleteAsync();
            }

            public Task<IReadOnlyList<PayoutTransaction>> ListAllAsync(Expression<Func<PayoutTransaction, bool>> predicate, params Expression<Func<PayoutTransaction, object>>[] includes)
            {
                return this.store.ListAllAsync(predicate, includes);
            }

            /// <summary>
            /// This throws on every call before anything is written, so the saved payout row keeps
            /// its earlier values.
            /// </summary>
            public Task UpdateAsync(PayoutTransaction payoutTransaction)
            {
                throw new IOException("Database is unavailable");
            }
        }

        /// <summary>
        /// Payouts default to cycle 1, whose run date is firstCycleRunDateTime; passing null leaves
        /// cycle 1 without a run date. Cycle 2 always ran today.
        /// </summary>
        private async Task<AdapterResult> RunAsync(object[] payouts, DateTime? firstCycleRunDateTime, bool failPayoutUpdates = false)
        {
            File.WriteAllText(this.path, JsonConvert.SerializeObject(new
            {
                PayoutTransactions = payouts,
                CycleTransactions = new[] { new { ID = 1, RunDateTime = firstCycleRunDateTime }, new { ID = 2, RunDateTime = (DateTime?)DateTime.Today } },
                Schemas = new[] { new { ID = 1, Name = "Monthly" } }
            }));
            // The store reads the file only in its constructor, so the file must be written first;
            // later saves write back the store's in-memory tables.
            JsonFileUnitOfWork store = new JsonFileUnitOfWork(this.path);
            // An empty mapper configuration is enough here, and NullLogger discards logger output;
            // the timing logs the tests check go to the Logs table instead.
            IBasePluginAsync plugin = new Plugin(failPayoutUpdates ? new FailingPayoutUpdates(store) : store, NullLogger<Plugin>.Instance, new MapperConfiguration(cfg => { }).CreateMapper());
            return await plugin.RunAsync(new DataBag<object>());
        }

        private static List<ResultPayoutTransaction> Entries(AdapterResult result)
        {
            // The processed payouts sit under the ProcessPayment key as a JSON string; the lookup
            // throws KeyNotFoundException when the key is absent, as it is in a failed run.
            return JsonConvert.DeserializeObject<List<ResultPayoutTransaction>>((string)result.ResultBag.ContextData[Constant.Plugin_Process_Key_ProcessPayment]);
        }

        private JToken Stored(string table, long id)
        {
            // Rows are re-read from disk, so only what the plug-in saved is seen; Single throws
            // unless exactly one row has the ID.
            return JObject.Parse(File.ReadAllText(this.path))[table].Single(row => (long)row["ID"] == id);
        }

        [Fact]
        public async Task PaysPendingAndExceptionPayoutsAndInvalidTargetsFromTheDayBeforeYesterday()
        {
            DateTime today = DateTime.Today;
            // Trace: row 1 is pending and 30 days old, and row 2 is an exception on cycle 2. Rows
            // 3, 4 and 5 have an invalid target and were created at noon two days, one day and
            // three days ago. Only 1, 2 and 3 are expected to be paid, so an invalid target is
            // retried only for the day before yesterday. Row 6 is already completed and stays
            // untouched.
            AdapterResult result = await RunAsync(new[]
            {
                Payout(1, PaymentStatus.PendingPayment, today.AddDays(-30)),
                Payout(2, PaymentStatus.ExceptionDuringPayment, today, 2),
                Payout(3, PaymentStatus.InvalidPaymentTargetMSISDN, today.AddDays(-2).AddHours(12)),
                Payout(4, PaymentStatus.InvalidPaymentTargetMSISDN, today.AddDays(-1).AddHours(12)),
                Payout(5, PaymentStatus.InvalidPaymentTargetMSISDN, today.AddDays(-3).AddHours(12)),
                Payout(6, PaymentStatus.PaymentCompleted, today.AddDays(-30), 2)
            }, today);

            Assert.Equal(Constant.Plugin_Process_Status_Success, result.ResultBag.ContextData[Constant.Plugin_Process_Status]);
            List<ResultPayoutTransaction> entries = Entries(result);
            // The result order is not part of the contract, so the IDs are sorted before
            // comparing.
            Assert.Equal(new long[] { 1, 2, 3 }, entries.Select(e => e.PayoutTransactionId).OrderBy(id => id));
            Assert.All(entries, e =>
            {
                Assert.Equal((byte)PaymentStatus.PaymentCompleted, e.PaymentStatusId);
                Assert.True(e.PaymentIsCompleted);
                Assert.True(e.IsSendSMS);
                // Each payout is expected to be paid on its first attempt.
                Assert.Equal(1, e.IterationNumber);
            });
            foreach (long id in new long[] { 1, 2, 3 })
            {
                JToken row = Stored("PayoutTransactions", id);
                Assert.Equal((byte)PaymentStatus.PaymentCompleted, (byte)row["PaymentStatusId"]);
                Assert.Equal("", (string)row["Payload"]);
                // Only the date is compared, because the time of the update varies.
                Assert.Equal(today, ((DateTime)row["LastUpdateDate"]).Date);
            }
            foreach ((long id, PaymentStatus status) in new[] { (4L, PaymentStatus.InvalidPaymentTargetMSISDN), (5L, PaymentStatus.InvalidPaymentTargetMSISDN), (6L, PaymentStatus.PaymentCompleted) })
            {
                JToken row = Stored("PayoutTransactions", id);
                Assert.Equal((byte)status, (byte)row["PaymentStatusId"]);
                Assert.Equal("earlier error", (string)row["Payload"]);
            }
        }

        [Fact]
        public async Task RefusedPayoutIsReportedWithItsIdAndKeepsItsStoredRow()
        {
            // The payout gateway throws ArgumentException for an empty dealer code, so row 1 is
            // refused while row 2, with dealer D100, goes through.
            AdapterResult result = await RunAsync(new[]
            {
                Payout(1, PaymentStatus.PendingPayment, DateTime.Today, dealerCode: ""),
                Payout(2, PaymentStatus.PendingPayment, DateTime.Today)
            }, DateTime.Today);

            // A refusal is reported as InvalidPaymentMethod in the result only; the saved row
            // keeps Pending and its old payload, and the other payout is still paid.
            ResultPayoutTransaction refused = Entries(result).Single(e => e.PaymentStatusId == (byte)PaymentStatus.InvalidPaymentMethod);
            Assert.Equal(1, refused.PayoutTransactionId);
            Assert.False(refused.PaymentIsCompleted);
            JToken refusedRow = Stored("PayoutTransactions", 1);
            Assert.Equal((byte)PaymentStatus.PendingPayment, (byte)refusedRow["PaymentStatusId"]);
            Assert.Equal("earlier error", (string)refusedRow["Payload"]);
            Assert.Equal((byte)PaymentStatus.PaymentCompleted, (byte)Stored("PayoutTransactions", 2)["PaymentStatusId"]);
        }

        [Fact]
        public async Task PayoutWhoseStoreFailsAfterTheGatewayPaidIsReportedAsPaidWithTheError()
        {
            // Here the gateway pays dealer D100 the 12.5, and then UpdateAsync throws IOException.
            AdapterResult result = await RunAsync(new[] { Payout(1, PaymentStatus.PendingPayment, DateTime.Today) }, DateTime.Today, failPayoutUpdates: true);

            ResultPayoutTransaction entry = Entries(result).Single();
            Assert.Equal(1, entry.PayoutTransactionId);
            Assert.Equal((byte)PaymentStatus.PaymentCompleted, entry.PaymentStatusId);
            Assert.True(entry.PaymentIsCompleted);
            // The entry still counts as paid, and the exception message is carried in Payload.
            Assert.Equal("Database is unavailable", entry.Payload);
        }

        [Fact]
        public async Task CycleWithoutRunDateFailsTheRunWithTheReason()
        {
            // The payout's cycle 1 has no run date. The expected reason is the message .NET gives
            // when Value is read from an empty Nullable, and the failed run gives no
            // ProcessPayment entry.
            AdapterResult result = await RunAsync(new[] { Payout(1, PaymentStatus.PendingPayment, DateTime.Today) }, null);

            Assert.Equal(Constant.Plugin_Process_Status_Faild, result.ResultBag.ContextData[Constant.Plugin_Process_Status]);
            Assert.Equal("Nullable object must have a value.", result.ResultBag.ContextData[Constant.Plugin_Process_Status_Faild_Reason]);
            Assert.False(result.ResultBag.ContextData.ContainsKey(Constant.Plugin_Process_Key_ProcessPayment));
        }

        [Fact]
        public async Task RunLogsTheFourStageTimings()
        {
            await RunAsync(new[] { Payout(1, PaymentStatus.PendingPayment, DateTime.Today) }, DateTime.Today);

            // The written file has no Logs table, so the list starts empty and all four rows come
            // from this run.
            JToken[] logs = JObject.Parse(File.ReadAllText(this.path))["Logs"].ToArray();
            Assert.Equal(4, logs.Length);
            for (int stage = 0; stage < 4; stage++)
            {
                // Newtonsoft writes enums as numbers by default, so the value is read as an int
                // before the cast.
                Assert.Equal(LogType.Info, (LogType)(int)logs[stage]["LogType"]);
                // The stages are expected in order, numbered 0 to 3 in the message prefix.
                Assert.StartsWith($"Log Time Performance RDate{stage} S:", (string)logs[stage]["Message"]);
            }
        }
    }
}
