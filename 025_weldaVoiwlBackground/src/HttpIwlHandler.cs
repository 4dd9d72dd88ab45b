using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Link;

namespace weldaVo.iwlBackground
{
    /// <summary>
    /// A DataContract serializer maps the JSON keys "file_path" and "open_process_name";
    /// "file_path" is required, so input without it is rejected.
    /// </summary>
    [DataContract]
    public class WorkRestSdkFileRequestData
    {
        [DataMember(Name="file_path", IsRequired=true)]
        public string FilePath { get; set; }

        [DataMember(Name="open_process_name")]
        public string OpenProcessName { get; set; }
    }

   /// <summary>
   /// parse and execute the iwl link
   /// </summary>
   public class HttpIwlHandler : IwlHandler<string>
   {
     /// <summary>
     /// instance creation method that can be replaced with an alternative for unit testing or code coverage purpose
     /// </summary>
     public static Func<LinkHandler<string>> CreateInstance { get; set; } = () => { return new HttpIwlHandler(); };

     /// <summary>
     /// parse the iwl link
     /// </summary>
     protected override LinkBase ParseLink(string linkInput)
     {
        // parse the link input
        LinkBase link = LinkIwl.CreateInstance(true);

        if(!link.Parse(linkInput))
        {
           // A link that fails to parse stops handling here, and the raw link text is put into the
           // message.
           throw new InvalidOperationException("invalid IWL link '" + linkInput + "'");
        }

        return link;
     }

     /// <summary>
     /// create wcommand instance for the given iwl link
     /// </summary>
     protected override IWCommand CreateICommand(LinkBase link, string linkInput)
     {
        // create the command from iwCommands.dll
       UriBuilder appRootPath = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
        // CodeBase is a URI, so the path is unescaped (for example "%20" becomes a space) before
        // iwCommands.dll is looked for beside this assembly.
        string assemblyPath = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(appRootPath.Path)), "iwCommands.dll");
        
        // link.ManagedCommand is the type name created from iwCommands.dll; a null handle and a
        // type that is not IWCommand both end up as null.
        IWCommand command = VelveMexActivator.CreateInstanceFrom(assemblyPath, link.ManagedCommand)?.Unwrap() as IWCommand;

        if (null == command)
        {
           throw new InvalidCastException(string.Format("failed to create command from '[{0}]{1}'", "iwCommands.dll", link.ManagedCommand));
        }

        return command;
     }
   }
}
