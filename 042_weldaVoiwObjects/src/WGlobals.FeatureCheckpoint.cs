namespace weldaVo.iwObjects
{
    public static partial class WGlobals
    {
        /// <summary>The checkpoints of the e-mail features.</summary>
        public static WFeatureCheckpoint FeatureCheckpoint { get; } = new WFeatureCheckpoint();
    }
}
