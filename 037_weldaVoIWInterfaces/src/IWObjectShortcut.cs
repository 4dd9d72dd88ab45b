namespace weldaVo.IWInterfaces
{
    /// <summary>A shortcut to another object: the target's database, id and type.</summary>
    public interface IWObjectShortcut
    {
        string TargetDatabase { get; set; }
        string TargetID { get; set; }
        WSTypes TargetWStype { get; set; }
    }
}
