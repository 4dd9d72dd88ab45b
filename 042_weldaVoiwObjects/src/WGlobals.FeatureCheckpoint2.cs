namespace weldaVo.iwObjects
{
    public static partial class WGlobals
    {
        /// <summary>The checkpoints of the Office add-ins.</summary>
        public static WFeatureCheckpoint FeatureCheckpoint2 { get; } = new WFeatureCheckpoint();
    }
}
