namespace weldaVo.IWInterfaces
{
    /// <summary>One additional property of an object.</summary>
    public interface IWAdditionalProperty
    {
        string Value { get; set; }
    }
}
