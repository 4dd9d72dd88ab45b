/*
 * Holds static factory delegates for MAPI session and message objects, context items and the
 * document commands used in filing. Callers create these objects through the fields, so assigning
 * a field changes what every later caller gets.
 */
using System;
using System.Runtime.CompilerServices;

namespace seldeRel
{
    public class ObjectsCreator
    {
        // Meant to be switchable when Filing is unit tested
        public static Func<Interop.MIVONOR.MAPIExSession> CreateMAPISession = () => weldaVo.iwObjects.MAPILoader.New_MAPIExSession();

        /// <summary>
        /// Each invocation creates a new message through MAPILoader.
        /// </summary>
        public static Func<Interop.MIVONOR.MAPIExMessage> CreateMAPIExMessage = () => weldaVo.iwObjects.MAPILoader.New_MAPIExMessage();

        public static Func<weldaVo.IWInterfaces.IWContextItems> CreateWContextItems = () => new weldaVo.iwObjects.WContextItems();

        /// <summary>
        /// Each command factory returns a new instance on every call.
        /// </summary>
        public static Func<weldaVo.IWInterfaces.IWCommand> CreateImportCmd = () => new weldaVo.iwCommands.WEmailImportCmd();

        public static Func<weldaVo.IWInterfaces.IWCommand> CreateDocImportCmd = () => new weldaVo.iwCommands.WDocImportCmd();

        public static Func<weldaVo.IWInterfaces.IWCommand> CreateNewVersionCmd = () => new weldaVo.iwCommands.WNewVersionCmd();

        public static Func<weldaVo.IWInterfaces.IWCommand> CreateFileOpenCmd = () => new weldaVo.iwCommands.WFileOpenCmd();

        public static Func<weldaVo.IWInterfaces.IWCommand> CreateFileSaveCmd = () => new weldaVo.iwCommands.WFileSaveCmd();

        public static Func<weldaVo.IWInterfaces.IWCommand> CreateRemoveSmartDocumentTagCmd = () => new weldaVo.iwCommands.WRemoveSmartDocumentTagCmd();

        public static Func<weldaVo.IWInterfaces.IWCommand> CreateUpdateFooterCmd = () => new weldaVo.iwCommands.WUpdateFooterCmd();

        /// <summary>
        /// Wraps CreateMAPIExMessage so that a failure is logged and null is returned instead of an
        /// exception. This also covers a replaced delegate that throws.
        /// </summary>
        public static Interop.MIVONOR.MAPIExMessage SafeCreateMAPIExMessage()
        {
            Interop.MIVONOR.MAPIExMessage oMxMessage = null;

            try
            {
                oMxMessage = CreateMAPIExMessage();
            }
            catch (Exception e)
            {
                weldaVo.Utilities.Log.PublishException(weldaVo.Utilities.ExceptionType.Error, e, e.Message);
            }

            return oMxMessage;
        }

    }
}
