namespace weldaVo.iwObjects
{
    /// <summary>The server events the add-ins react to.</summary>
    public class WEvents
    {
    }
}
