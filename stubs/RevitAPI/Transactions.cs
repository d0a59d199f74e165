// Stand-in for Autodesk Revit's API (not Autodesk's code): transactions and sub-transactions over the document's undo journal.
using System;
using RvtInvalidOperation = Autodesk.Revit.Exceptions.InvalidOperationException;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    /// <summary>One open at a time per document; RollBack undoes every change made since Start.</summary>
    public class Transaction : IDisposable
    {
        readonly Document doc;
        string name;
        TransactionStatus status;
        public Transaction(Document document) : this(document, null) { }
        public Transaction(Document document, string name)
        {
            doc = document ?? throw new Exceptions.ArgumentNullException("document");
            this.name = name;
        }
        public bool IsValidObject => true;
        public string GetName() => name;
        public void SetName(string name) => this.name = name;
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status == TransactionStatus.Started;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;
        public TransactionStatus Start(string name) { this.name = name; return Start(); }
        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started) throw new RvtInvalidOperation("The transaction has already been started.");
            if (doc.OpenTransaction != null)
                throw new RvtInvalidOperation("Starting a new transaction is not permitted. It could be because another transaction already started and has not been completed yet.");
            if (string.IsNullOrEmpty(name)) throw new RvtInvalidOperation("The transaction must have a name.");
            doc.UndoLog.Clear();
            doc.OpenTransaction = this;
            return status = TransactionStatus.Started;
        }
        /// <summary>Keeps the changes (sub-transactions still open count as committed).</summary>
        public TransactionStatus Commit()
        {
            // Commit here only closes any open sub-transactions, clears the undo log and always
            // returns Committed; Revit's Commit also regenerates the document and runs failure
            // processing, which can end the commit as RolledBack instead.
            End(TransactionStatus.Committed);
            doc.UndoLog.Clear();
            return status = TransactionStatus.Committed;
        }
        public TransactionStatus RollBack()
        {
            End(TransactionStatus.RolledBack);
            doc.Undo(0);
            doc.OpenTransaction = null;
            return status = TransactionStatus.RolledBack;
        }
        void End(TransactionStatus subStatus)
        {
            if (status != TransactionStatus.Started) throw new RvtInvalidOperation("The transaction has not been started.");
            foreach (SubTransaction s in doc.OpenSubs) s.Close(subStatus);
            doc.OpenSubs.Clear();
            if (subStatus == TransactionStatus.Committed) doc.OpenTransaction = null;
        }
        /// <summary>Rolls back if still started.</summary>
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    /// <summary>Only inside a started Transaction; RollBack undoes the changes since its own Start.</summary>
    public class SubTransaction : IDisposable
    {
        readonly Document doc;
        TransactionStatus status;
        int mark;
        public SubTransaction(Document document) { doc = document ?? throw new Exceptions.ArgumentNullException("document"); }
        public bool IsValidObject => true;
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status == TransactionStatus.Started;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;
        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started) throw new RvtInvalidOperation("The sub-transaction has already been started.");
            if (doc.OpenTransaction == null) throw new RvtInvalidOperation("A sub-transaction can only be started inside an open transaction.");
            mark = doc.UndoLog.Count;
            doc.OpenSubs.Add(this);
            return status = TransactionStatus.Started;
        }
        public TransactionStatus Commit() => Finish(TransactionStatus.Committed);
        public TransactionStatus RollBack()
        {
            Finish(TransactionStatus.RolledBack);
            doc.Undo(mark);
            return status;
        }
        TransactionStatus Finish(TransactionStatus to)
        {
            if (status != TransactionStatus.Started) throw new RvtInvalidOperation("The sub-transaction has not been started.");
            int at = doc.OpenSubs.IndexOf(this);
            for (int i = doc.OpenSubs.Count - 1; i >= at; i--) doc.OpenSubs[i].Close(to);
            doc.OpenSubs.RemoveRange(at, doc.OpenSubs.Count - at);
            return status;
        }
        internal void Close(TransactionStatus to) => status = to;
        /// <summary>Rolls back if still started.</summary>
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }
}
