namespace weldaVo.iwObjects
{
    /// <summary>The user events the product log records.</summary>
    public enum EventType
    {
        UserRestart
    }
}
