using Newtonsoft.Json;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Reports that a feature was used to the end, with what it did, to the product log (cloud-marked).</summary>
    public class WFeatureCheckpoint
    {
        public void EmitOnComplete(EnumCheckpointEnabledFeature feature, object result = null)
        {
            WProdCloudLog.Info($"checkpoint {feature} complete" + (result == null ? "" : ": " + JsonConvert.SerializeObject(result)), true);
        }
    }
}
