// Stand-in for the persistence library's unit of work and repository interfaces.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;

namespace EVBERO.CommissionEngine.Persistence.Interfaces.OT
{
    public interface IUnitOfWork
    {
        IPayoutTransactionRepository PayoutTransactions { get; }
        ICycleTransactionRepository CycleTransactions { get; }
        ISchemaRepository Schemas { get; }
        ILogRepository Logs { get; }

        Task CompleteAsync();
    }
}

namespace EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables
{
    public interface IPayoutTransactionRepository
    {
        Task<IReadOnlyList<PayoutTransaction>> ListAllAsync(Expression<Func<PayoutTransaction, bool>> predicate, params Expression<Func<PayoutTransaction, object>>[] includes);
        Task UpdateAsync(PayoutTransaction payoutTransaction);
    }

    public interface ICycleTransactionRepository
    {
        Task<CycleTransaction> GetByIdAsync(long id);
    }

    public interface ISchemaRepository
    {
        Task<Schema> GetByIdAsync(int id);
        Task<Schema> GetSchemasIncludeBySchemaID(int schemaID);
    }

    public interface ILogRepository
    {
        string SourceName { get; }

        Task LogToDb(string source, LogType logType, string message, string details);
    }
}
