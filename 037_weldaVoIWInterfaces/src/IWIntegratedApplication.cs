namespace weldaVo.IWInterfaces
{
    /// <summary>An application that opens server documents.</summary>
    public interface IWIntegratedApplication
    {
        bool IsFileOpened(string fileName, out IWIntegratedDocument integratedDoc);
    }
}
