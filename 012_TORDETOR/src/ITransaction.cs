using System;

namespace TORDETOR
{
    /// <summary>
    /// A transaction on an IConnection; disposing it without Commit rolls it back.
    /// </summary>
    public interface ITransaction : IDisposable
    {
        object Transaction { get; }

        void Commit();

        void Rollback();
    }
}
