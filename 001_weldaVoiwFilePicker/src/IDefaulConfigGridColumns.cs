/*
 * Grid column lists tied to a container type string: three methods return column-name lists, while
 * GetGridColumns returns nothing and takes an optional flag that defaults to false.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections.Generic;

    public interface IDefaulConfigGridColumns
    {
        string GetContainerType();

        List<string> GetRequiredColumns();

        List<string> GetDefaultColumns();

        List<string> GetAvailableColumns();

        void GetGridColumns(bool convertToImProfileAttribute = false);
    }
}
