/*
 * Maps a search-criterion id to one of five editor kinds and builds either a full row (an
 * AdvancedSearchCtrl wrapping the editor) or the bare editor alone. GetControlTypeFromId treats
 * the reserved ids as text, parses any other id with Enum.TryParse as a WSProfileAttributeID name
 * or number, and passes the result to GetControlTypeFromAttributeId. CreateControl and
 * CreateInnerCtrl switch on that kind and call the matching per-kind delegate or CreateInstance
 * hook. Every builder is a settable static delegate, so callers can substitute their own. An id
 * that cannot be parsed yields ControlType.None, which both builders reject with
 * NotSupportedException.
 */
using System;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.AdvancedSearch;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    public static class AdvancedSearchCtrlFactory
    {
        /// <summary>
        /// Builds a row whose only editor is a text editor; both the row and the editor come from
        /// their CreateInstance hooks.
        /// </summary>
        public static Func<IAdvancedSearchCtrl> CreateTextCtr { get; set; } = () =>
        {
            var advancedSearchCtrl = AdvancedSearchCtrl.CreateInstance();
            var advancedSearchTextCtrl = AdvancedSearchTextCtrl.CreateInstance();
            advancedSearchCtrl.Add(advancedSearchTextCtrl);
            return advancedSearchCtrl;
        };

        public static Func<IAdvancedSearchCtrl> CreateBooleanCtrl { get; set; } = () =>
        {
            var advancedSearchCtrl = AdvancedSearchCtrl.CreateInstance();
            var booleanCtrl = AdvancedSearchBooleanCtrl.CreateInstance();
            advancedSearchCtrl.Add(booleanCtrl);
            return advancedSearchCtrl;
        };

        /// <summary>
        /// The only builder that takes the server. The server goes to the presenter, which is
        /// created around the same view instance that is then added to the row, so the presenter
        /// drives the editor that is actually shown.
        /// </summary>
        public static Func<IWWeldaVoServer, IAdvancedSearchCtrl> CreateMultiSelectCtrl { get; set; } = (IWWeldaVoServer server) =>
         {
             var advancedSearchCtrl = AdvancedSearchCtrl.CreateInstance();
             var multiSelectCtrlView = AdvancedSearchMultiSelectCtrl.CreateInstance();
             advancedSearchCtrl.MultiSelectCtrlPresenter = AdvancedSearchMultiSelectCtrlPresenter.CreateInstance(multiSelectCtrlView, server);
             advancedSearchCtrl.Add((IFilePickerCtrl)multiSelectCtrlView);
             return advancedSearchCtrl;
         };

        public static Func<IAdvancedSearchCtrl> CreateNumericCtrl { get; set; } = () =>
        {
            var advancedSearchCtrl = AdvancedSearchCtrl.CreateInstance();
            var numericCtrl = AdvancedSearchNumericCtrl.CreateInstance();
            advancedSearchCtrl.Add(numericCtrl);
            return advancedSearchCtrl;
        };

        public static Func<IAdvancedSearchCtrl> CreateDateCtrl { get; set; } = () =>
        {
            var advancedSearchCtrl = AdvancedSearchCtrl.CreateInstance();
            var dateCtrl = AdvancedSearchDateCtrl.CreateInstance();
            advancedSearchCtrl.Add(dateCtrl);
            return advancedSearchCtrl;
        };

        /// <summary>
        /// Ids that skip enum parsing and always get the text editor. Matching is exact and
        /// case-sensitive, so Keyword is not reserved and goes on to Enum.TryParse.
        /// </summary>
        static readonly string[] ReservedSearchCriteriaIds = { "keyword", "alias", "body" };
        /// <summary>
        /// Groups attribute values by editor kind. Each group of cases falls through to a single
        /// return of Text, Numeric, Boolean, Date or Multiple.
        /// </summary>
        public static ControlType GetControlTypeFromAttributeId(WSProfileAttributeID attrId)
        {
            switch (attrId)
            {
                case (WSProfileAttributeID)0:
                case (WSProfileAttributeID)3:
                case (WSProfileAttributeID)4:
                case (WSProfileAttributeID)16:
                case (WSProfileAttributeID)17:
                case (WSProfileAttributeID)20:
                case (WSProfileAttributeID)24:
                case (WSProfileAttributeID)37:
                case (WSProfileAttributeID)38:
                case (WSProfileAttributeID)39:
                case (WSProfileAttributeID)40:
                case (WSProfileAttributeID)60:
                case (WSProfileAttributeID)61:
                case (WSProfileAttributeID)62:
                case (WSProfileAttributeID)63:
                case (WSProfileAttributeID)64:
                case (WSProfileAttributeID)65:
                case (WSProfileAttributeID)66:
                case (WSProfileAttributeID)67:
                case (WSProfileAttributeID)68:
                case (WSProfileAttributeID)69:
                case (WSProfileAttributeID)70:
                case (WSProfileAttributeID)71:
                case (WSProfileAttributeID)72:
                case (WSProfileAttributeID)73:
                case (WSProfileAttributeID)74:
                case (WSProfileAttributeID)75:
                case (WSProfileAttributeID)76:
                case (WSProfileAttributeID)77:
                case (WSProfileAttributeID)78:
                case (WSProfileAttributeID)79:
                case (WSProfileAttributeID)80:
                case (WSProfileAttributeID)82:
                case (WSProfileAttributeID)83:
                case (WSProfileAttributeID)89:
                case (WSProfileAttributeID)100:
                case (WSProfileAttributeID)104:
                case (WSProfileAttributeID)105:
                case (WSProfileAttributeID)106:
                case (WSProfileAttributeID)108:
                case (WSProfileAttributeID)110:
                case (WSProfileAttributeID)119:
                case (WSProfileAttributeID)120:
                case (WSProfileAttributeID)122:
                case (WSProfileAttributeID)123:
                case (WSProfileAttributeID)126:
                case (WSProfileAttributeID)127:
                case (WSProfileAttributeID)128:
                case (WSProfileAttributeID)129:
                case (WSProfileAttributeID)130:
                case (WSProfileAttributeID)131:
                case (WSProfileAttributeID)201:
                case (WSProfileAttributeID)203:
                case (WSProfileAttributeID)205:
                case (WSProfileAttributeID)206:
                case (WSProfileAttributeID)207:
                    return ControlType.Text;

                case (WSProfileAttributeID)1:
                case (WSProfileAttributeID)2:
                case (WSProfileAttributeID)12:
                case (WSProfileAttributeID)13:
                case (WSProfileAttributeID)41:
                case (WSProfileAttributeID)42:
                case (WSProfileAttributeID)43:
                case (WSProfileAttributeID)44:
                    // Only these values get the numeric editor.
                    return ControlType.Numeric;


                case (WSProfileAttributeID)14:
                case (WSProfileAttributeID)15:
                case (WSProfileAttributeID)19:
                case (WSProfileAttributeID)21:
                case (WSProfileAttributeID)22:
                case (WSProfileAttributeID)23:
                case (WSProfileAttributeID)49:
                case (WSProfileAttributeID)50:
                case (WSProfileAttributeID)51:
                case (WSProfileAttributeID)52:
                case (WSProfileAttributeID)97:
                case (WSProfileAttributeID)98:
                case (WSProfileAttributeID)101:
                case (WSProfileAttributeID)102:
                case (WSProfileAttributeID)103:
                case (WSProfileAttributeID)111:
                case (WSProfileAttributeID)117:
                case (WSProfileAttributeID)118:
                case (WSProfileAttributeID)121:
                case (WSProfileAttributeID)124:
                    // These values get the boolean editor.
                    return ControlType.Boolean;

                case (WSProfileAttributeID)10:
                case (WSProfileAttributeID)11:
                case (WSProfileAttributeID)45:
                case (WSProfileAttributeID)46:
                case (WSProfileAttributeID)47:
                case (WSProfileAttributeID)48:
                case (WSProfileAttributeID)81:
                case (WSProfileAttributeID)85:
                case (WSProfileAttributeID)99:
                case (WSProfileAttributeID)107:
                case (WSProfileAttributeID)109:
                case (WSProfileAttributeID)112:
                case (WSProfileAttributeID)113:
                case (WSProfileAttributeID)114:
                case (WSProfileAttributeID)115:
                case (WSProfileAttributeID)116:
                case (WSProfileAttributeID)200:
                case (WSProfileAttributeID)202:
                    // These values get the date editor.
                    return ControlType.Date;

                case (WSProfileAttributeID)5:
                case (WSProfileAttributeID)6:
                case (WSProfileAttributeID)7:
                case (WSProfileAttributeID)8:
                case (WSProfileAttributeID)9:
                case (WSProfileAttributeID)18:
                case (WSProfileAttributeID)25:
                case (WSProfileAttributeID)26:
                case (WSProfileAttributeID)27:
                case (WSProfileAttributeID)28:
                case (WSProfileAttributeID)29:
                case (WSProfileAttributeID)30:
                case (WSProfileAttributeID)31:
                case (WSProfileAttributeID)32:
                case (WSProfileAttributeID)33:
                case (WSProfileAttributeID)34:
                case (WSProfileAttributeID)35:
                case (WSProfileAttributeID)36:
                case (WSProfileAttributeID)53:
                case (WSProfileAttributeID)54:
                case (WSProfileAttributeID)84:
                case (WSProfileAttributeID)96:
                case (WSProfileAttributeID)125:
                    // These values get the multi-select editor; CreateControl builds that row with
                    // the server argument.
                    return ControlType.Multiple;

                // Any value not listed gets a text editor instead of an error. For example, an id
                // string of 999 parses with Enum.TryParse as a number and lands here.
                default:
                    return ControlType.Text;
            }
        }

        /// <summary>
        /// Returns None only when the id is null, or when it is neither reserved nor text that
        /// Enum.TryParse can read. For example, body gives Text, while the text 2 parses to value
        /// 2, which the switch maps to Numeric.
        /// </summary>
        public static ControlType GetControlTypeFromId(object id)
        {
            // Checked before parsing, so the reserved words never reach Enum.TryParse.
            if (ReservedSearchCriteriaIds.Contains(id?.ToString()))
            {
                return ControlType.Text;
            }
            if (!Enum.TryParse(id?.ToString(), out WSProfileAttributeID profile))
            {
                return ControlType.None;
            }
            return GetControlTypeFromAttributeId(profile);

        }

        /// <summary>
        /// Builds a complete row for the id and sets the id on it. ControlType.None, including a
        /// null id, throws NotSupportedException before any row is created.
        /// </summary>
        public static Func<string, IWWeldaVoServer, IAdvancedSearchCtrl> CreateControl { get; set; } = (id, server) =>
        {
            IAdvancedSearchCtrl ctrl = null;
            switch (GetControlTypeFromId(id))
            {
                case ControlType.Text:
                    ctrl = CreateTextCtr();
                    break;
                case ControlType.Numeric:
                    ctrl = CreateNumericCtrl();
                    break;
                case ControlType.Boolean:
                    ctrl = CreateBooleanCtrl();
                    break;
                case ControlType.Date:
                    ctrl = CreateDateCtrl();
                    break;
                case ControlType.Multiple:
                    ctrl = CreateMultiSelectCtrl(server);
                    break;
                case ControlType.None:
                default:
                    throw new NotSupportedException("control type is not supported");
            }
            // Set after the editor is added; the row's Id setter also derives its automation ids
            // from this value.
            ctrl.Id = id;
            return ctrl;
        };

        /// <summary>
        /// Returns only the editor for the id, with no surrounding row, so no row events are wired
        /// and no presenter is created, even for multi-select. Unsupported ids throw just as they
        /// do in CreateControl.
        /// </summary>
        public static Func<string, IFilePickerCtrl> CreateInnerCtrl { get; set; } = (id) =>
        {
            IFilePickerCtrl ctrl = null;
            switch (GetControlTypeFromId(id))
            {
                case ControlType.Text:
                    ctrl = AdvancedSearchTextCtrl.CreateInstance();
                    break;
                case ControlType.Numeric:
                    ctrl = AdvancedSearchNumericCtrl.CreateInstance();
                    break;
                case ControlType.Boolean:
                    ctrl = AdvancedSearchBooleanCtrl.CreateInstance();
                    break;
                case ControlType.Date:
                    ctrl = AdvancedSearchDateCtrl.CreateInstance();
                    break;
                case ControlType.Multiple:
                    // Unlike CreateMultiSelectCtrl, this path involves no server and no presenter.
                    ctrl = (IFilePickerCtrl)AdvancedSearchMultiSelectCtrl.CreateInstance();
                    break;
                case ControlType.None:
                default:
                    throw new NotSupportedException("control type is not supported");
            }
            return ctrl;
        };
    }
}
