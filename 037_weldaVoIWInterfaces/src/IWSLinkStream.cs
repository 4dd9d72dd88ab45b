namespace weldaVo.IWInterfaces
{
    /// <summary>A document that carries its link stream (the serialised links to server documents).</summary>
    public interface IWSLinkStream
    {
        string Stream { get; set; }
    }
}
