namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The profile fields menu ("weldaVo.Field.&lt;attribute&gt;"): the add-in inserts the field into
    /// the footer itself; the command tells the ribbon it is available for a server document.
    /// </summary>
    public class WAddinGetField : WAddinFileCommand
    {
        protected override int ExecuteCommand() => 0;
    }
}
