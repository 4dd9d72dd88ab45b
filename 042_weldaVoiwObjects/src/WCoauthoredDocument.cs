namespace weldaVo.iwObjects
{
    /// <summary>A document open for co-authoring from the cloud drive.</summary>
    public class WCoauthoredDocument
    {
    }
}
