namespace weldaVo.IWInterfaces
{
    /// <summary>Downloads the configuration files of one category.</summary>
    public interface IWConfigDownload
    {
        void ExecuteDownload(IWConfigFileInfos configFileInfos);
    }
}
