namespace weldaVo.IWInterfaces
{
    /// <summary>A server as the picker forms list it.</summary>
    public interface IWFormServer
    {
    }
}
