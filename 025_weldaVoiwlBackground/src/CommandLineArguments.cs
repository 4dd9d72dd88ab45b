using System;
using weldaVo.Utilities;

namespace weldaVo.iwlBackground
{
   /// <summary>
   /// retrieval of command line argument
   /// </summary>
   public class CommandLineArguments
   {
        public CommandLineArguments()
        {
           Debugger = false;
        }

        /// <summary>
        /// Parse is virtual to allow for override for unit tests
        /// </summary>
        public virtual bool Parse(string[] args)
        {
            // Arguments match case-insensitively, so "/debugger" also sets Debugger; any other
            // argument is only logged at debug level.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToUpperInvariant())
                {
                    case "/DEBUGGER":
                        Debugger = true;                        
                        break;
                    default:
                        Log.Debug(string.Format("unsupported command line argument ({0}), ignored.", args[i]));
                        break;
                }
            }

            // Always returns true: an unknown argument never makes parsing fail.
            return true;
        }

        /// <summary>
        /// /DEBUGGER shall not be in production settings
        /// </summary>
        public virtual bool Debugger { get; set; }

    } // end of class
}
