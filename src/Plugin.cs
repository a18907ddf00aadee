/*
 * Settles commission payouts. RunAsync selects payout transactions that are pending or failed,
 * groups them by cycle, and loads each cycle's run date for the notification text. It then passes
 * each transaction to ProcessPendingPaymentTransactionRecordAlbevex, which calls the payout
 * gateway, saves the new status and sends an SMS. The per-transaction results go into the result
 * bag as JSON with a success status; an exception that escapes the loop gives a failed status and
 * its message instead. ProcessPendingPaymentTransactionRecord is a second path that routes a
 * transaction by schema payment method and payout method through file-writing integration helpers.
 * It then commits. Both paths read and write through the injected unit of work.
 */
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.DummyData;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;
using EVBERO.PluginHost.Common.DataContract;
using EVBERO.PluginHost.Common.DataContract.Adapter;
using EVBERO.PluginHost.Common.DataContract.Plugin;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.OT.Dtos;

namespace EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.OT
{
    using Persistence.Interfaces.OT;
    using Persistence.Interfaces.OT.Tables;
    using Plugins.PayoutManager.ProcessPayment.OT.Dtos;
    using Domain.OT;
    using AutoMapper;
    using Common.DataContract;
    using ExternalIntegrations;

    /// <summary>
    /// The host calls RunAsync with a data bag, which this class does not read, and reads its
    /// status and payload from the returned AdapterResult.
    /// </summary>
    public class Plugin : IBasePluginAsync
    {
        private int _pluginID;
        public int PluginID { get => _pluginID; set => _pluginID = value; }
        public ILogger Logger { get; }

        /// <summary>
        /// Gives access to the payout, cycle, schema and log repositories and to CompleteAsync;
        /// every processing method goes through this one instance.
        /// </summary>
        private readonly IUnitOfWork unitOfWork;

        public Plugin(IUnitOfWork unitOfWork, ILogger<Plugin> logger, IMapper mapper)
        {
            this.unitOfWork = unitOfWork;

            this.Logger = logger;

        }

        public async Task<AdapterResult> RunAsync(DataBag<object> adapterDataBag)
        {
            // Four stage timers are written to the log at the end. RDate2 and RDate3 are
            // overwritten on each pass, so they hold the last transaction's and the last cycle's
            // durations.
            var RDate0 = TimeSpan.Zero;
            var RDate1 = TimeSpan.Zero;
            var RDate2 = TimeSpan.Zero;
            var RDate3 = TimeSpan.Zero;


            var result = new AdapterResult();


            try
            {
                DateTime RDate0_S = DateTime.Now;
                RDate0 = (DateTime.Now - RDate0_S);

                DateTime curentDate = DateTime.Now;
                // Midnight of the previous day: a run at 10th 14:30 gives the 9th at 00:00.
                DateTime dayBackDateTime = new DateTime(curentDate.Year, curentDate.Month, curentDate.Day).AddDays(-1);

                List<ResultPayoutTransaction> resultPayoutTransactions = new List<ResultPayoutTransaction>();


                int invalidPaymentDestinationTransactionsPeriodTimeInDays = 1;
                // One day before that: for the example above, the 8th at 00:00.
                DateTime invalidDistinationMinDate = dayBackDateTime.AddDays(-invalidPaymentDestinationTransactionsPeriodTimeInDays);

                DateTime RDate1_S = DateTime.Now;
                // && binds tighter than ||, so pending and exception-during-payment rows are taken
                // at any age. Invalid-target-MSISDN and invalid-method rows are taken only if
                // created in [invalidDistinationMinDate, dayBackDateTime). A run on the 10th
                // retries those created on the 8th only.
                IReadOnlyList<PayoutTransaction> needProcessingPayouts = await unitOfWork.PayoutTransactions.ListAllAsync(p => p.PaymentStatusId == (byte)PaymentStatus.PendingPayment ||
                                                                                                                              p.PaymentStatusId == (byte)PaymentStatus.ExceptionDuringPayment ||
                                                                                                                              (p.PaymentStatusId == (byte)PaymentStatus.InvalidPaymentTargetMSISDN ||
                                                                                                                               p.PaymentStatusId == (byte)PaymentStatus.InvalidPaymentMethod) &&
                                                                                                                              p.CreatedDate >= invalidDistinationMinDate && p.CreatedDate < dayBackDateTime, p => p.CommissionTransaction);
                RDate1 = (DateTime.Now - RDate1_S);

                // Grouping by cycle means each cycle row is fetched once, not once per
                // transaction.
                var groupedPayouts = needProcessingPayouts.GroupBy(p => p.CycleTransactionID);
                foreach (var cyclePayouts in groupedPayouts)
                {
                    List<PayoutTransaction> payoutTransactions = cyclePayouts.ToList();

                    // A missing cycle row or a null RunDateTime throws here; this is outside the
                    // per-transaction handling, so it ends the whole run in the outer catch and no
                    // results are returned.
                    CycleTransaction cycleTransaction = await unitOfWork.CycleTransactions.GetByIdAsync(cyclePayouts.Key);

                    DateTime cycleTransactionDate = cycleTransaction.RunDateTime.Value.Date;
                    DateTime RDate3_S = DateTime.Now;
                    foreach (PayoutTransaction transaction in payoutTransactions)
                    {

                        DateTime RDate2_S = DateTime.Now;

                        // The requester argument is null because this method does not read it. It
                        // catches its own exceptions, so one failed payout does not stop the loop.
                        ResultPayoutTransaction resultProcess = await ProcessPendingPaymentTransactionRecordAlbevex(transaction, null, cycleTransactionDate);
                        resultPayoutTransactions.Add(resultProcess);
                        RDate2 = (DateTime.Now - RDate2_S);
                    }
                    RDate3 = (DateTime.Now - RDate3_S);
                }


                // Whole seconds and the millisecond component; a 65.2 s stage logs as S:65 MS:200.
                await unitOfWork.Logs.LogToDb(unitOfWork.Logs.SourceName ?? String.Empty, LogType.Info, $"Log Time Performance RDate0 S:{(int)RDate0.TotalSeconds} MS: {RDate0.Milliseconds}", String.Empty);
                await unitOfWork.Logs.LogToDb(unitOfWork.Logs.SourceName ?? String.Empty, LogType.Info, $"Log Time Performance RDate1 S:{(int)RDate1.TotalSeconds} MS: {RDate1.Milliseconds}", String.Empty);
                await unitOfWork.Logs.LogToDb(unitOfWork.Logs.SourceName ?? String.Empty, LogType.Info, $"Log Time Performance RDate2 S:{(int)RDate2.TotalSeconds} MS: {RDate2.Milliseconds}", String.Empty);
                await unitOfWork.Logs.LogToDb(unitOfWork.Logs.SourceName ?? String.Empty, LogType.Info, $"Log Time Performance RDate3 S:{(int)RDate3.TotalSeconds} MS: {RDate3.Milliseconds}", String.Empty);

                // Serializes only after every cycle is processed; the failure branch below never
                // carries partial results.
                var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(resultPayoutTransactions);
                result.ResultBag.ContextData.Add(Constant.Plugin_Process_Key_ProcessPayment, jsonString);
                result.ResultBag.ContextData.Add(Constant.Plugin_Process_Status, Constant.Plugin_Process_Status_Success);
            }
            catch (Exception ex)
            {
                // Any exception escaping the loop or the logging lands here. The status is set to
                // failed and the exception message is added as the reason.
                result.ResultBag.ContextData.Add(Constant.Plugin_Process_Status, Constant.Plugin_Process_Status_Faild);
                result.ResultBag.ContextData.Add(Constant.Plugin_Process_Status_Faild_Reason, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Fetches channel members from LopkupsIntegration and copies each record into the local
        /// RequesterDto, one field at a time, in source order. A null list from the lookup throws
        /// at the foreach.
        /// </summary>
        private async Task<List<RequesterDto>> GetListRequester()
        {
            List<DummyData.RequesterDto> ChannelMembers = await LopkupsIntegration.GetChannelMembers();
            List<RequesterDto> lstRequesters = new List<RequesterDto>();
            foreach (var item in ChannelMembers)
            {
                lstRequesters.Add(new RequesterDto
                {
                    Code = item.Code,
                    CommissionPrepaidMSISDN = item.CommissionPrepaidMSISDN,
                    DistributerId = item.DistributerId,
                    Id = item.Id,
                    EReloadAccountNumber = item.EReloadAccountNumber,
                    IsMonthlyCommission = item.IsMonthlyCommission,
                    Name = item.Name,
                    PostpaidTarget = item.PostpaidTarget,
                    PrepaidTarget = item.PrepaidTarget,
                    PrepaidTargetEndDate = item.PrepaidTargetEndDate,
                    LanguagePreferenceIsEnglish = item.LanguagePreferenceIsEnglish,
                    PrepaidTargetStartDate = item.PrepaidTargetStartDate,
                    ProcessRequesterID = item.ProcessRequesterID,
                    RefillMSISDN = item.RefillMSISDN,
                    RegionID = item.RegionID,
                    RequesterClassId = item.RequesterClassId,
                    RequesterPayoutId = item.RequesterPayoutId,
                    SegmentId = item.SegmentId
                });
            }
            return lstRequesters;
        }

        /// <summary>
        /// The order matters: the gateway call comes first, then the row is marked completed and
        /// saved, then the SMS is sent. The returned string from the gateway is not examined. Any
        /// call that returns without throwing counts as paid. IterationNumber is fixed at 1 because
        /// the full amount goes in one call.
        /// </summary>
        private async Task<ResultPayoutTransaction> ProcessPendingPaymentTransactionRecordAlbevex(PayoutTransaction transaction, RequesterDto requester, DateTime cycleTransactionDate)
        {
            bool paymentIsCompleted = false;
            ResultPayoutTransaction result = new ResultPayoutTransaction();

            try
            {
                DateTime RDateExternalIntegration_S = DateTime.Now;
                // Amount is sent as text in the current culture's number format. A null Schema
                // navigation throws here, before payment, and ends in the InvalidPaymentMethod
                // branch of the catch.
                string resultPay = await PayoutIntegration.CommissionPayout(transaction.DealerCode, transaction.Amount.ToString(), transaction.Schema.Name);
                var RDateExternalIntegration = (DateTime.Now - RDateExternalIntegration_S);

                // Set as soon as the gateway returns, so the catch below can tell a later failure
                // from an unpaid one.
                paymentIsCompleted = true;
                transaction.PaymentStatusId = (byte)PaymentStatus.PaymentCompleted;
                transaction.LastUpdateDate = DateTime.Now;
                // An empty payload on success is passed through to the result unchanged.
                transaction.Payload = "";
                DateTime RDateDB_UpdateAsync_S = DateTime.Now;
                await unitOfWork.PayoutTransactions.UpdateAsync(transaction);
                var RDateDB_UpdateAsync = (DateTime.Now - RDateDB_UpdateAsync_S);

                // Always true after the status is set above; it gates the schema lookup and the SMS.
                if (transaction.PaymentStatusId == (byte)PaymentStatus.PaymentCompleted)
                {
                    try
                    {
                        DateTime RDateSendSMS_S = DateTime.Now;

                        int msgLanguageId = 1;
                        // Blocks on .Result. A null SchemaID or a lookup failure is caught by the
                        // inner handler and only clears IsSendSMS; the payment still counts as
                        // completed.
                        Schema schema = unitOfWork.Schemas.GetSchemasIncludeBySchemaID(transaction.SchemaID.Value).Result;

                        result.IsSendSMS = await NotificationIntegration.SendSMS(transaction.DealerCode,
                                                         transaction.Amount,
                                                         cycleTransactionDate.ToShortDateString(),
                                                         schema.NotificationID);
                        var RDateSendSMS = (DateTime.Now - RDateSendSMS_S);
                    }
                    catch (Exception ex)
                    {
                        result.IsSendSMS = false;
                    }

                }

                result.PayoutTransactionId = transaction.ID;
                result.IterationNumber = 1;
                result.Payload = transaction.Payload;
                // Keeps only the date part, so 14:30 on the 10th is reported as the 10th at 00:00.
                result.LastUpdateDate = (transaction.LastUpdateDate.HasValue) ? ((DateTime)transaction.LastUpdateDate).Date : null;
                result.PaymentStatusId = transaction.PaymentStatusId;
                result.PaymentIsCompleted = paymentIsCompleted;
            }
            catch (Exception ex)
            {
                // A failure after the gateway paid, such as a failed update, is reported as paid;
                // else the returned status says InvalidPaymentMethod. The error is the payload.
                result.PayoutTransactionId = transaction.ID;
                result.IsSendSMS = false;
                result.PaymentStatusId = (byte)(paymentIsCompleted ? PaymentStatus.PaymentCompleted : PaymentStatus.InvalidPaymentMethod);
                result.PaymentIsCompleted = paymentIsCompleted;
                result.Payload = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Does nothing unless a requester is given; with null it returns an empty result (id 0,
        /// status 0) and saves nothing. The schema's payment method picks the route:
        /// ReloadByStoredValue then branches on the requester's payout method, and LMPoints adds
        /// points for the dealer code. Each route updates the row, a completed payment triggers an
        /// SMS, and CompleteAsync commits at the end whether or not the try failed.
        /// </summary>
        private async Task<ResultPayoutTransaction> ProcessPendingPaymentTransactionRecord(PayoutTransaction transaction, RequesterDto requester, DateTime cycleTransactionDate)
        {
            bool paymentIsCompleted = false;
            string payLoad = string.Empty;
            // Fallback when the requester has neither MSISDN. The PayByPrepaid branch compares
            // against this value to detect a missing target.
            string defaultRefillMsisdn = "27000000000";


            string MaxAmount = "100";
            // Largest amount sent in one balance adjustment; larger payouts are split into chunks
            // of this size.
            double payoutTransaction_MaxAmount = double.Parse(MaxAmount);
            string senderMSISDN = "MSISDN";
            string countryCode = "968";
            int iterationNumber = 0;
            List<int> reponseCodeLst = new List<int>();

            ResultPayoutTransaction result = new ResultPayoutTransaction();

            if (requester != null)
            {

                // Outside the try: a null SchemaID or a missing schema throws to the caller
                // without the transaction being updated.
                Schema transactionSchema = await unitOfWork.Schemas.GetByIdAsync((int)transaction.SchemaID);
                // Enum.ToObject accepts values with no named member. Such a value matches neither
                // case below, so nothing is paid or updated, though CompleteAsync still runs.
                PaymentMethod paymentMethod = (PaymentMethod)Enum.ToObject(typeof(PaymentMethod), transactionSchema.PaymentMethod);

                try
                {
                    // The commission MSISDN wins over the refill MSISDN, and the fallback is used
                    // only when both are null. An empty string is kept as is.
                    string dealerMsisdn = requester.CommissionPrepaidMSISDN ?? requester.RefillMSISDN ?? defaultRefillMsisdn;

                    switch (paymentMethod)
                    {
                        case PaymentMethod.ReloadByStoredValue:
                            // An exception here is raised before anything is paid, so the catch
                            // marks the row InvalidPaymentMethod with this message as payload.
                            if (requester.RequesterPayoutId == 0)
                                throw new Exception("Payment faild for " + dealerMsisdn + " because of missing fill the value of RequesterPayoutId");

                            // A payout method id matching neither inner case leaves the status
                            // untouched, but the row is still passed to UpdateAsync below.
                            DealerPayoutMethod dealerPayoutMethod = (DealerPayoutMethod)Enum.ToObject(typeof(DealerPayoutMethod), requester.RequesterPayoutId);



                            switch (dealerPayoutMethod)
                            {

                                case DealerPayoutMethod.PayByPrepaid: // requester has a refill

                                    if (dealerMsisdn != defaultRefillMsisdn)
                                    {
                                        payLoad = PaymentMethod.ReloadByStoredValue.ToString();


                                        double transactionAmount = transaction.Amount;
                                        // Amounts up to the cap go in one call, with the bare
                                        // transaction ID as the reference.
                                        if (transactionAmount <= payoutTransaction_MaxAmount)
                                        {
                                            int responseCode = IntegrationPaymentGateway_AdjustAccountBalancePGW(dealerMsisdn, Convert.ToDecimal(transactionAmount), transaction.ID.ToString());
                                            reponseCodeLst.Add(responseCode);
                                            iterationNumber = 1;

                                        }
                                        else
                                        {
                                            // Ceiling of amount over cap: 250 gives 2.5, rounded
                                            // up to 3 chunks of 100, 100 and 50. The references
                                            // are ID_0, ID_1 and ID_2.
                                            double iterationLoopMax = GetIterationNumber(transactionAmount, payoutTransaction_MaxAmount);
                                            // The ceiling is a whole number, so its string parses
                                            // as an int.
                                            iterationNumber = int.Parse(iterationLoopMax.ToString());

                                            int adjustmentIteration = 0;
                                            while (adjustmentIteration < iterationLoopMax)
                                            {
                                                string transactionNo = transaction.ID.ToString() + "_" + adjustmentIteration.ToString();

                                                // Full chunks are sent while at least the cap
                                                // remains. For 200, both passes send 100 and the
                                                // remainder ends at 0.
                                                if (transactionAmount >= payoutTransaction_MaxAmount)
                                                {
                                                    int adjustResponseCode = IntegrationPaymentGateway_AdjustAccountBalancePGW(dealerMsisdn, Convert.ToDecimal(payoutTransaction_MaxAmount), transactionNo);
                                                    reponseCodeLst.Add(adjustResponseCode);
                                                    transactionAmount = (transactionAmount - payoutTransaction_MaxAmount);
                                                }
                                                else
                                                {
                                                    int adjustResponseCode = IntegrationPaymentGateway_AdjustAccountBalancePGW(dealerMsisdn, Convert.ToDecimal(transactionAmount), transactionNo);
                                                    reponseCodeLst.Add(adjustResponseCode);
                                                }

                                                // Only the first chunk's code is checked inside the
                                                // loop, so a rejected first chunk stops further
                                                // chunks. Later chunks are judged together by the
                                                // check after the loop, and code 7 is accepted
                                                // alongside 0.
                                                if (adjustmentIteration == 0)
                                                {
                                                    if (!((reponseCodeLst.Count > 0) & reponseCodeLst.All(code => code == 0 || code == 7))) //response 0 for success 
                                                        throw new Exception("Payment faild for " + dealerMsisdn + " With response Code " + string.Join(", ", reponseCodeLst.ToArray()));
                                                }

                                                adjustmentIteration++;
                                            }
                                        }

                                        // Every collected code must be 0 or 7. A rejected chunk
                                        // throws with all codes listed, even after earlier chunks
                                        // went through. paymentIsCompleted is still false at that
                                        // point, so the catch records InvalidPaymentMethod.
                                        if ((reponseCodeLst.Count > 0) & reponseCodeLst.All(code => (code == 0 || code == 7)))  //response 0 for success
                                        {
                                            paymentIsCompleted = true;
                                            transaction.PaymentStatusId = (byte)PaymentStatus.PaymentCompleted;
                                            transaction.LastUpdateDate = DateTime.Now;
                                            transaction.Payload = payLoad;
                                        }
                                        else
                                        {
                                            throw new Exception("Payment faild for " + dealerMsisdn + " With response Code " + string.Join(", ", reponseCodeLst.ToArray()));//response 0 for success
                                        }


                                    }

                                    else
                                    {
                                        // No money moves here, yet paymentIsCompleted is set. The
                                        // result therefore reports completion, and any later
                                        // exception takes the already-paid branch of the catch.
                                        paymentIsCompleted = true;
                                        transaction.PaymentStatusId = (byte)PaymentStatus.InvalidPaymentTargetMSISDN;
                                        transaction.LastUpdateDate = DateTime.Now;
                                    }

                                    reponseCodeLst.Clear();
                                    break;
                                case DealerPayoutMethod.PayByEReload:
                                    // An empty or null eReload account skips the gateway and marks
                                    // the row InvalidPaymentEReloadAccount.
                                    if (!string.IsNullOrEmpty(requester.EReloadAccountNumber))
                                    {
                                        payLoad = PaymentMethod.ReloadByStoredValue.ToString();
                                        // The whole amount is sent in one call with no chunking.
                                        // Here only code 0 counts as success.
                                        int responseCode = IntegrationPaymentGateway_CreditCommissionByEReload(requester.EReloadAccountNumber, dealerMsisdn, Convert.ToDecimal(transaction.Amount), transaction.ID.ToString());

                                        if (responseCode == 0)  //response 0 for success
                                        {
                                            paymentIsCompleted = true;
                                            transaction.PaymentStatusId = (byte)PaymentStatus.PaymentCompleted;
                                            transaction.LastUpdateDate = DateTime.Now;
                                            transaction.Payload = payLoad;
                                            iterationNumber = 1;
                                        }
                                        else
                                        {
                                            throw new Exception("eReload Payment faild for " + requester.Code + ",EReload " + requester.EReloadAccountNumber + " With response Code " + responseCode.ToString()); //response 0 for success
                                        }
                                    }
                                    else
                                    {
                                        paymentIsCompleted = true;
                                        transaction.PaymentStatusId = (byte)PaymentStatus.InvalidPaymentEReloadAccount;
                                        transaction.LastUpdateDate = DateTime.Now;
                                    }

                                    break;
                            }


                            // Runs for every outcome of the payout-method switch, so the status
                            // set above reaches the repository before the SMS and the commit.
                            await unitOfWork.PayoutTransactions.UpdateAsync(transaction);

                            break;
                        case PaymentMethod.LMPoints:
                            // A blank dealer code skips the points call and marks the row
                            // PaymentBlocked.
                            string dealerCode = transaction.DealerCode;
                            if (!string.IsNullOrWhiteSpace(dealerCode))
                            {
                                payLoad = PaymentMethod.LMPoints.ToString();

                                // Distinct UpdatedBy values of the evaluation results,
                                // comma-joined. For example, a, b, a becomes a,b. A null
                                // CommissionTransaction or result list throws before any points
                                // are added.
                                string agent = string.Join(",", transaction.CommissionTransaction.EvaluationResults.Select(er => er.UpdatedBy).Distinct().ToList());
                                // The (int) cast drops the fraction, so an amount of 12.9 adds 12
                                // points.
                                int responseCode = IntegrationPaymentGateway_AddPoints(agent, transaction.DealerCode, transaction.SalesPersonCode, (int)transaction.Amount, transaction.ID.ToString());

                                if (responseCode == 0)  //response 0 for success
                                {
                                    paymentIsCompleted = true;
                                    transaction.PaymentStatusId = (byte)PaymentStatus.PaymentCompleted;
                                    transaction.LastUpdateDate = DateTime.Now;
                                    transaction.Payload = payLoad;
                                    iterationNumber = 1;
                                }
                                else
                                {
                                    throw new Exception("Add points faild for dealer " + dealerCode + " With response Code " + responseCode.ToString());//response 0 for success
                                }

                            }
                            else
                            {
                                paymentIsCompleted = true;
                                transaction.PaymentStatusId = (byte)PaymentStatus.PaymentBlocked;
                                transaction.LastUpdateDate = DateTime.Now;
                            }
                            await unitOfWork.PayoutTransactions.UpdateAsync(transaction);

                            break;
                    }

                    // An SMS failure of any kind only clears IsSendSMS; it does not change the
                    // payment status.
                    if (transaction.PaymentStatusId == (byte)PaymentStatus.PaymentCompleted)
                    {
                        try
                        {
                            Schema schema = unitOfWork.Schemas.GetSchemasIncludeBySchemaID(transaction.SchemaID.Value).Result;

                            result.IsSendSMS = await NotificationIntegration.SendSMS(transaction.DealerCode,
                                                             transaction.Amount,
                                                             cycleTransactionDate.ToShortDateString(),
                                                             schema.NotificationID);
                        }
                        catch (Exception)
                        {
                            result.IsSendSMS = false;
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Already-paid failures: stored-value reloads are marked
                    // ExceptionDuringPayment with no reversal. Points are removed again and the
                    // row is marked only if removal returns 0; otherwise no further update is
                    // made. RunAsync's query reselects ExceptionDuringPayment rows at any age.
                    if (paymentIsCompleted)  //if amount already paid then try to swap transaction
                    {
                        switch (paymentMethod)
                        {
                            case PaymentMethod.ReloadByStoredValue:
                                transaction.PaymentStatusId = (byte)PaymentStatus.ExceptionDuringPayment;
                                transaction.LastUpdateDate = DateTime.Now;
                                transaction.Payload = payLoad;
                                await unitOfWork.PayoutTransactions.UpdateAsync(transaction);

                                break;
                            case PaymentMethod.LMPoints:

                                string agent = string.Join(",", transaction.CommissionTransaction.EvaluationResults.Select(er => er.UpdatedBy).Distinct().ToList());
                                int responseCode = IntegrationPaymentGateway_RemovePoints(agent, transaction.DealerCode,
                                                                                          transaction.SalesPersonCode,
                                                                                          (int)transaction.Amount, transaction.ID.ToString());

                                if (responseCode == 0)  //response 0 for success
                                {

                                    transaction.PaymentStatusId = (byte)PaymentStatus.ExceptionDuringPayment;
                                    transaction.LastUpdateDate = DateTime.Now;
                                    transaction.Payload = payLoad;
                                    await unitOfWork.PayoutTransactions.UpdateAsync(transaction);
                                }
                                break;

                        }
                    }
                    else
                    {

                        // Unpaid failures keep the exception text as payload. RunAsync retries
                        // InvalidPaymentMethod rows only when they were created within its two-day
                        // window.
                        transaction.PaymentStatusId = (byte)PaymentStatus.InvalidPaymentMethod;
                        transaction.LastUpdateDate = DateTime.Now;
                        transaction.Payload = ex.Message;
                        await unitOfWork.PayoutTransactions.UpdateAsync(transaction);
                    }
                }

                // Commits everything updated above. The SMS has already been sent by this point,
                // so a notification can go out before the status is committed.
                await unitOfWork.CompleteAsync();

                result.PayoutTransactionId = transaction.ID;
                // Number of chunks for split reloads, 1 for single-call successes, and 0 when no
                // payment call succeeded.
                result.IterationNumber = iterationNumber;
                result.Payload = transaction.Payload;
                result.LastUpdateDate = (transaction.LastUpdateDate.HasValue) ? ((DateTime)transaction.LastUpdateDate).Date : null;
                result.PaymentStatusId = transaction.PaymentStatusId;
                result.PaymentIsCompleted = paymentIsCompleted;

            }

            return result;
        }

        /// <summary>
        /// Appends the MSISDN, amount and reference as one line to a fixed text file and returns 0,
        /// which the caller reads as success. AppendText creates the file if needed but throws if
        /// the folder is absent; that exception reaches the caller's catch.
        /// </summary>
        private int IntegrationPaymentGateway_AdjustAccountBalancePGW(string refillMsisdn, decimal amount, string transactionNo)
        {
            string sPath = @"C:\Integration\AdjustAccountBalancePGW.txt";
            using (System.IO.StreamWriter file = System.IO.File.AppendText(sPath))
            {
                string text = "RefillMsisdn : " + refillMsisdn;
                text += " , Amount : " + amount.ToString();
                text += " , TransactionNo : " + transactionNo;

                file.WriteLine(text);
                file.Close();

                return 0; //Success
            }
        }

        /// <summary>
        /// Same file-append pattern as the balance adjustment, with the eReload account added to
        /// the line. It returns 0, which counts as success.
        /// </summary>
        private int IntegrationPaymentGateway_CreditCommissionByEReload(string eReloadAccountNumber, string dealerMsisdn, decimal amount, string transactionNo)
        {
            string sPath = @"C:\Integration\CreditCommissionByEReload.txt";
            using (System.IO.StreamWriter file = System.IO.File.AppendText(sPath))
            {
                string text = "EReloadAccountNumber : " + eReloadAccountNumber;
                text += " , DealerMsisdn : " + dealerMsisdn;
                text += " , Amount : " + amount.ToString();
                text += " , TransactionNo : " + transactionNo;

                file.WriteLine(text);
                file.Close();

                return 0; //Success
            }
        }

        /// <summary>
        /// Writes sender, MSISDN and message as one line to its file and returns true.
        /// </summary>
        private bool Integration_SendSMS(string sender, string msisdn, string message)
        {
            string sPath = @"C:\Integration\SendSMS.txt";
            using (System.IO.StreamWriter file = System.IO.File.AppendText(sPath))
            {
                string text = "Sender : " + sender;
                text += " , Msisdn : " + msisdn;
                text += " , message : " + message;

                file.WriteLine(text);
                file.Close();

            }

            return true;
        }

        /// <summary>
        /// Appends the reversal details to its file and returns 0, which the compensation branch
        /// treats as a successful removal.
        /// </summary>
        private int IntegrationPaymentGateway_RemovePoints(string agent, string dealerCode, string saleManCode, int amount, string referenceID)
        {
            string sPath = @"C:\Integration\RemovePoints.txt";
            using (System.IO.StreamWriter file = System.IO.File.AppendText(sPath))
            {
                string text = "Agent : " + agent;
                text += " , Dealer Code : " + dealerCode;
                text += " , SaleMan Code : " + saleManCode;
                text += " , Amount : " + amount.ToString();
                text += " , ReferenceID : " + referenceID;


                file.WriteLine(text);
                file.Close();

                return 0; //Success
            }
        }

        /// <summary>
        /// Appends agent, dealer, salesperson, points and reference to its file and returns 0,
        /// which the LMPoints route reads as success.
        /// </summary>
        private int IntegrationPaymentGateway_AddPoints(string agent, string dealerCode, string saleManCode, int amount, string referenceID)
        {
            string sPath = @"C:\Integration\AddPoints.txt";
            using (System.IO.StreamWriter file = System.IO.File.AppendText(sPath))
            {
                string text = "Agent : " + agent;
                text += " , Dealer Code : " + dealerCode;
                text += " , SaleMan Code : " + saleManCode;
                text += " , Amount : " + amount.ToString();
                text += " , ReferenceID : " + referenceID;

                file.WriteLine(text);
                file.Close();

                return 0; //Success
            }

        }

        /// <summary>
        /// Rounds the ratio up: 250 over 100 gives 3, and 300 over 100 gives 3. Its only caller
        /// passes amounts above the cap, so the result is at least 2.
        /// </summary>
        private double GetIterationNumber(double transactionAmount, double paymentMaxAmount)
        {
            double division = (transactionAmount / paymentMaxAmount);
            double noOfIteration = Math.Ceiling(division);

            return noOfIteration;
        }


    }
}
