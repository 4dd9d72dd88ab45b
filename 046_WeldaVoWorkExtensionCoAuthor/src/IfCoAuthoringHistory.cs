namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>A document whose co-authoring activity is recorded in its history.</summary>
    public interface IfCoAuthoringHistory
    {
    }
}
