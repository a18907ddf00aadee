// Stand-in for the database: one unit of work over a JSON file that holds the tables
// PayoutTransactions, CycleTransactions, Schemas and Logs. Every write saves the whole file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;
using Newtonsoft.Json;

namespace EVBERO.CommissionEngine.Persistence.OT
{
    public class JsonFileUnitOfWork : IUnitOfWork, IPayoutTransactionRepository, ICycleTransactionRepository, ISchemaRepository, ILogRepository
    {
        private readonly string path;
        private readonly Tables tables;

        public JsonFileUnitOfWork(string path)
        {
            this.path = path;
            this.tables = JsonConvert.DeserializeObject<Tables>(File.ReadAllText(path));
        }

        public IPayoutTransactionRepository PayoutTransactions => this;
        public ICycleTransactionRepository CycleTransactions => this;
        public ISchemaRepository Schemas => this;
        public ILogRepository Logs => this;
        public string SourceName => Path.GetFileName(this.path);

        public Task CompleteAsync()
        {
            this.Save();
            return Task.CompletedTask;
        }

        /// <summary>
        /// CommissionTransaction is nested in each payout's row, so the includes need no loading.
        /// </summary>
        public Task<IReadOnlyList<PayoutTransaction>> ListAllAsync(Expression<Func<PayoutTransaction, bool>> predicate, params Expression<Func<PayoutTransaction, object>>[] includes)
        {
            foreach (PayoutTransaction payout in this.tables.PayoutTransactions)
            {
                payout.Schema = this.tables.Schemas.Find(s => s.ID == payout.SchemaID);
            }
            IReadOnlyList<PayoutTransaction> rows = this.tables.PayoutTransactions.Where(predicate.Compile()).ToList();
            return Task.FromResult(rows);
        }

        public Task UpdateAsync(PayoutTransaction payoutTransaction)
        {
            int index = this.tables.PayoutTransactions.FindIndex(p => p.ID == payoutTransaction.ID);
            this.tables.PayoutTransactions[index] = payoutTransaction;
            this.Save();
            return Task.CompletedTask;
        }

        Task<CycleTransaction> ICycleTransactionRepository.GetByIdAsync(long id)
        {
            return Task.FromResult(this.tables.CycleTransactions.Find(c => c.ID == id));
        }

        Task<Schema> ISchemaRepository.GetByIdAsync(int id)
        {
            return Task.FromResult(this.tables.Schemas.Find(s => s.ID == id));
        }

        public Task<Schema> GetSchemasIncludeBySchemaID(int schemaID)
        {
            return this.Schemas.GetByIdAsync(schemaID);
        }

        public Task LogToDb(string source, LogType logType, string message, string details)
        {
            this.tables.Logs.Add(new Log { Source = source, LogType = logType, Message = message, Details = details });
            this.Save();
            return Task.CompletedTask;
        }

        private void Save()
        {
            File.WriteAllText(this.path, JsonConvert.SerializeObject(this.tables, Formatting.Indented));
        }

        private class Tables
        {
            public List<PayoutTransaction> PayoutTransactions { get; set; } = new List<PayoutTransaction>();
            public List<CycleTransaction> CycleTransactions { get; set; } = new List<CycleTransaction>();
            public List<Schema> Schemas { get; set; } = new List<Schema>();
            public List<Log> Logs { get; set; } = new List<Log>();
        }
    }
}
