using System;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Marks that the add-in itself is opening a document of a cloud co-authoring session (for
    /// instance re-opening it after a co-authoring save). Create makes the new context the current
    /// one until it is disposed; disposing brings back the one before.
    /// </summary>
    public sealed class NgCoAuthoringContext : IDisposable
    {
        private readonly NgCoAuthoringContext _previous;

        private NgCoAuthoringContext(bool inCoAuthoringSave)
        {
            _previous = Context;
            InCoAuthoringSave = inCoAuthoringSave;
        }

        /// <summary>The current context; null when none is open.</summary>
        public static NgCoAuthoringContext Context { get; private set; }

        /// <summary>True when the document is opened again as part of a co-authoring save.</summary>
        public bool InCoAuthoringSave { get; }

        public static NgCoAuthoringContext Create(bool inCoAuthoringSave)
        {
            return Context = new NgCoAuthoringContext(inCoAuthoringSave);
        }

        public void Dispose()
        {
            if (Context == this)
            {
                Context = _previous;
            }
        }
    }
}
