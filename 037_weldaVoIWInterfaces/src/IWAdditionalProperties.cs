namespace weldaVo.IWInterfaces
{
    /// <summary>Additional properties of an object, beyond its profile.</summary>
    public interface IWAdditionalProperties
    {
        int Count { get; }
        void AddItem(string name, string value);
        IWAdditionalProperty ItemByName(string name);
    }
}
