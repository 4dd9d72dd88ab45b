using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A column of the picker's result grid: the profile attribute it shows and its name.</summary>
    public class CWGridViewField : IWGridViewField
    {
        public CWGridViewField(WSProfileAttributeID id, string name)
        {
            ID = id;
            Name = name;
        }

        public WSProfileAttributeID ID { get; }
        public string Name { get; }
    }
}
