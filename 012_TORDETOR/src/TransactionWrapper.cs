using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Data.SQLite;

namespace TORDETOR
{
    /// <summary>
    /// Wraps a SQLite transaction so that disposing it without a Commit rolls it back. Rollback
    /// failures are logged instead of thrown; Commit failures are logged and thrown.
    /// </summary>
    public class TransactionWrapper : ITransaction, IDisposable
    {
        private readonly SQLiteTransaction m_oTransaction = null;
        private bool bCommitted = false; // ensure we don't commit or rollback more than once
        private bool bDisposed = false; // to detect redundant calls

        public TransactionWrapper(SQLiteTransaction oTransaction)
        {
            m_oTransaction = oTransaction;
        }

        public object Transaction { get { return m_oTransaction; } }

        public void Rollback()
        {
            try
            {
                m_oTransaction?.Rollback();
            }
            catch (System.Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
            }
            // Set even when the rollback fails, so Dispose does not try to roll back a second
            // time.
            bCommitted = true;
        }

        public void Commit()
        {
            try
            {
                m_oTransaction?.Commit();
            }
            catch (System.Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
                throw;
            }
            // Set only when the commit succeeded; after a failed one Dispose rolls back.
            bCommitted = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDispose)
        {
            if (bDispose && !bDisposed)
            {
                // Leaving a using block without Commit lands here, which undoes the work.
                if (!bCommitted)
                {
                    Rollback();
                }
                try
                {
                    m_oTransaction?.Dispose();
                }
                catch
                {
                }
            }
            bDisposed = true;
        }
    }
}
