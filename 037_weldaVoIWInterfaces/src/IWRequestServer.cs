namespace weldaVo.IWInterfaces
{
    /// <summary>An object that needs the server it runs against.</summary>
    public interface IWRequestServer
    {
        IWWeldaVoServer weldaVoServer { get; set; }
    }
}
