namespace weldaVo.iwObjects
{
    /// <summary>The mapping of profile attributes to server fields for the picker's grid.</summary>
    public static class MasterProfileMapping
    {
    }
}
