namespace weldaVo.iwObjects
{
    /// <summary>The "what is new" page of an update.</summary>
    public static class WBeamerWhatIsNew
    {
    }
}
