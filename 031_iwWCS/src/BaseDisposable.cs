/*
 * Base for disposable wrappers: Dispose() runs the subclass Dispose(true) and suppresses
 * finalization, and SafeDispose disposes a possibly null object while swallowing exceptions.
 */
using System;

namespace iwWCS
{
  public abstract class BaseDisposable : IDisposable
  {
    protected bool bDisposed;

    protected abstract void Dispose(bool disposing);

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize((object) this);
    }

    protected void SafeDispose(IDisposable obj)
    {
      try
      {
        obj?.Dispose();
      }
      catch
      {
      }
    }
  }
}
