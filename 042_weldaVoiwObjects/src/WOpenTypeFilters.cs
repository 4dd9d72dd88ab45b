namespace weldaVo.iwObjects
{
    /// <summary>The file-type filters of the open form.</summary>
    public class WOpenTypeFilters
    {
    }
}
