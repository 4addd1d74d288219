// Stand-in for Spring.NET's transaction definitions (Spring.Transaction), which no registry
// serves: only the members that the project calls.
using System.Data;

namespace Spring.Transaction
{
    /// <summary>How a transactional method joins the transaction already under way.</summary>
    public enum TransactionPropagation
    {
        Required,
        Supports,
        Mandatory,
        RequiresNew,
        NotSupported,
        Never,
        Nested
    }

    /// <summary>The settings of a transaction.</summary>
    public interface ITransactionDefinition
    {
        TransactionPropagation PropagationBehavior { get; }

        IsolationLevel TransactionIsolationLevel { get; }

        /// <summary>Seconds; -1 for none.</summary>
        int TransactionTimeout { get; }
    }
}

namespace Spring.Transaction.Support
{
    public class DefaultTransactionDefinition : ITransactionDefinition
    {
        public TransactionPropagation PropagationBehavior { get; set; }

        public IsolationLevel TransactionIsolationLevel { get; set; } = IsolationLevel.ReadCommitted;

        public int TransactionTimeout { get; set; } = -1;
    }
}
