namespace weldaVo.iwObjects
{
    /// <summary>Conversions of server values.</summary>
    public static class WSConvert
    {
    }
}
