namespace weldaVo.IWInterfaces
{
    /// <summary>The servers the picker forms list, and the current one.</summary>
    public interface IWFormServerList
    {
        string current_server { get; set; }
        string[] servers { get; }
        bool TryGetServerByName(string name, string database, out IWFormServer server);
    }
}
