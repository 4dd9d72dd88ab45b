namespace weldaVo.IWInterfaces
{
    /// <summary>A document open in an integrated application.</summary>
    public interface IWIntegratedDocument
    {
        string FullName { get; }
        void Activate();
    }
}
