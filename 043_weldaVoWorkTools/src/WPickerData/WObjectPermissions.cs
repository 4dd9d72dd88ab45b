namespace weldaVo.Work.Tools.WPickerData
{
    /// <summary>The rights a picker grants on the object it makes (the save picker's new document).</summary>
    public class WObjectPermissions
    {
    }
}
