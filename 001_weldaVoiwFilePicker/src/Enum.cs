/*
 * Declares the enums used for custom-field tabs, grid column kinds, connection state, item-type
 * filters and dialog modes.
 */
using System.Linq;

namespace weldaVo.iwFilePicker
{
  /// <summary>
  /// Each value equals the matching CntrlCentPropProfileAttrId value and therefore the
  /// WSProfileAttributeID value, so a cast moves between all three. Only custom1 to custom12,
  /// custom29 and custom30 are listed.
  /// </summary>
  public enum CustomTabToImProfile
  {
    custom1 = (int)CntrlCentPropProfileAttrId.custom1,
    custom2 = (int)CntrlCentPropProfileAttrId.custom2,
    custom3 = (int)CntrlCentPropProfileAttrId.custom3,
    custom4 = (int)CntrlCentPropProfileAttrId.custom4,
    custom5 = (int)CntrlCentPropProfileAttrId.custom5,
    custom6 = (int)CntrlCentPropProfileAttrId.custom6,
    custom7 = (int)CntrlCentPropProfileAttrId.custom7,
    custom8 = (int)CntrlCentPropProfileAttrId.custom8,
    custom9 = (int)CntrlCentPropProfileAttrId.custom9,
    custom10 = (int)CntrlCentPropProfileAttrId.custom10,
    custom11 = (int)CntrlCentPropProfileAttrId.custom11,
    custom12 = (int)CntrlCentPropProfileAttrId.custom12,
    custom29 = (int)CntrlCentPropProfileAttrId.custom29,
    custom30 = (int)CntrlCentPropProfileAttrId.custom30,
  }

  public enum DataGridColumnType
  {
    Image,
    Text,
    CheckBox,
    Template
  }
  public enum ConnectionMode
  {
    Offline = 0,
    Online = 1
  }      
  
  public enum DataGridWSTypesRef
  {
    /// <summary>
    /// Every value except None is a power of two. Without a Flags attribute, ToString on a combined
    /// value prints the number.
    /// </summary>
    None = 0,
    Workspaces = 1,
    Emails = 8,
    Documents = 4,
    Folders = 2,
    MyFavorites = 1024,
    MyWorkspaces = 512,
    MyFavoritesAndCategories = 1024, // kept the value same as MyFavorites to distinguish both the types from the caller side.
    CustomTabMetadata = 256
  }
  public enum DialogMode
  {
    Browse = 0,
    Open = 1,
    OpenOffline = 2, 
    Save = 3,
    SaveOffline = 4
  }
}
