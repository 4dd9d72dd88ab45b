namespace weldaVo.IWInterfaces
{
    /// <summary>The email filing service's repository of business objects.</summary>
    public interface IWWcsRepository
    {
        object GetBusinessObject(EFS_BUSINESSOBJECT businessObject);
    }
}
