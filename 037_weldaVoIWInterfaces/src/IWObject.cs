namespace weldaVo.IWInterfaces
{
    /// <summary>An object of the document store: its id, database, server and rights.</summary>
    public interface IWObject
    {
        string ID { get; set; }
        string Database { get; set; }
        string ServerName { get; set; }
        IWWeldaVoServer Server { get; }
        string InternalID { get; }
        WSTypes ObjectType { get; }
        WSAccessRights EffectiveRights { get; }
        bool HasSameID(IWObject wObject);
    }
}
