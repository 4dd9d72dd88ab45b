namespace weldaVo.IWInterfaces
{
    /// <summary>A request to file an email message on the server.</summary>
    public interface IWEMFilingRequest
    {
        IWDocument DocProfile { get; }
        IWEmailProfile EmailFilingProfile { get; }
        IWStrings OtherProperties { get; }
    }
}
