using weldaVo.IWInterfaces;

namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>
    /// Base of the co-authoring extension's objects: the server the object belongs to.
    /// </summary>
    public abstract class VelveMexObject : IfVelveMexObject
    {
        protected VelveMexObject()
        {
        }

        protected VelveMexObject(IWWeldaVoServer server)
        {
            Server = server;
        }

        public IWWeldaVoServer Server { get; }

        public abstract bool IsOK { get; }

        public abstract string ObjectID { get; }
    }
}
