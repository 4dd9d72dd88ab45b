namespace weldaVo.iwObjects
{
    /// <summary>
    /// The base of the messages the client's processes send each other through their pipes; the
    /// receiving side knows a message by its type.
    /// </summary>
    public abstract class WIPCMessageBase
    {
        /// <summary>The full name of the message's type, e.g. "weldaVo.iwObjects.WIPCActivity".</summary>
        public string TypeFullName => GetType().FullName;
    }
}
