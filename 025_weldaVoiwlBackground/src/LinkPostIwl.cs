using Microsoft.Win32;
using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Link;
using weldaVo.Work.RestServices.WRestResponseContracts;

namespace weldaVo.iwlBackground
{
   /// <summary>
   /// the POST iwl link that has unstructured data in json document as the body
   /// </summary>
   public class LinkPostIwl : LinkIwl
   {
     /// <summary>
     /// return instance POST iwl link
     /// </summary>
     public static Func<bool, LinkBase> CreateInstance { get; set; } = (protectedByDefault) => { return new LinkPostIwl() { ProtectedByDefault = protectedByDefault }; };

     /// <summary>
     /// parse the iwl provided as a JSON doc
     /// </summary>
     public override bool Parse(string input)
     {
        // Every return below calls Log.TraceExit to pair with this entry trace.
        Log.TraceEnter("iwlBackground.LinkPostIwl.Parse starts");

        // deserialize the iwl in json format to the iwl contract
        Iwl iwlContract = WJsonConvert.FromJsonStringDeserialize<Iwl>(input);
        if(null == iwlContract)
        {
            Log.TraceExit("false");
            return false;
        }

        // Objects are gathered here and go into LinkTargetObjects only after the server and target
        // checks pass.
        IWObjects objects = new WObjects();

        // server
        Server = iwlContract.Server;

        // get application user id
        RequestUserId = iwlContract.UserId;

        // filesystem location
        FilePathContracts = iwlContract.FilePaths;

        // selected
        if (null != iwlContract.Selected)
        {
            // ***** do not use serialized objects ******
            foreach (DocProfile item in iwlContract.Selected)
            {
                // A complete profile becomes a full document built from the posted data. Otherwise
                // only database and id are kept.
                if (IsProfileComplete(item))
                {
                    objects.AddItem(new WDocument(item, Server));
                }
                else
                {
                    objects.AddItem(new WObject(item.Database, item.Id, Server));
                }
            }
        }

        // always latest version field
        if (iwlContract.Latest.HasValue)
        {
            Int32 alwaysLatestVersion = iwlContract.Latest.Value;

            // Only 0 and 1 are accepted. For example, 2 or -1 is logged and AlwaysLatestVersion
            // keeps its previous value.
            if( alwaysLatestVersion < 0 || alwaysLatestVersion > 1)
            {
                Log.Warn(string.Format("ignore invalid latest field value: {0}", alwaysLatestVersion));
            }
            else
            {
                AlwaysLatestVersion = alwaysLatestVersion;
            }
        }

        // verb
        if (!string.IsNullOrEmpty(iwlContract.Verb))
        {
            // A verb without a dot gets COMMAND_NAMESPACE prefixed; a dotted verb is used as the
            // full command name.
            Verb = iwlContract.Verb.Contains(".") ? iwlContract.Verb : COMMAND_NAMESPACE + iwlContract.Verb;
        }

        // validate input
        if(string.IsNullOrEmpty(Server))
        {
            Log.Error(string.Format("server name is missing in iwl {0}", input));
            Log.TraceExit("false");
            return false;
        }

        // check the linked target
        if (0 == objects.Count)
        {
            if (null == FilePathContracts || 0 == FilePathContracts.Length)
            {
                Log.Error(string.Format("link target is missing in iwl {0}", input));
                Log.TraceExit("false");
                return false;
            }
        }

        // assuming the caller has done the proper enumeration that the links don't span too many objects
        if (!string.IsNullOrEmpty(Verb))
        {
            ManagedCommand = Verb;
        }

        LinkTarget = ELinkTargetType.Document;

        if (null != objects && 0 < objects.Count)
        {
            LinkTargetObjects.AppendWObjects(objects);
        }

        // Without a verb, the default open command depends on ProtectedByDefault.
        if (string.IsNullOrEmpty(ManagedCommand))
        {
            ManagedCommand = ProtectedByDefault ? FILE_OPEN_PROTECTED_COMMAND : FILE_OPEN_COMMAND;
        }

        if ((null != ManagedCommand) && (ManagedCommand.Equals(FILE_OPEN_COMMAND, StringComparison.OrdinalIgnoreCase)))
        {
            // Only the plain open command gets the origin marker, added before AddCustomProperties
            // so that it is passed on with the rest.
            iwlContract.CustomProperties.Add("weldaVo.ShellFileOpenCommandOrigin", "weldaVo.CalledFromZipHttpServer");
        }

        AddCustomProperties(iwlContract.CustomProperties);

        Log.TraceExit("true");

        return true;
     }

     /// <summary>
     /// test if all the fields needed for the IWL creation process have been set.
     /// </summary>
     private bool IsProfileComplete(DocProfile profile)
     {
        if (string.IsNullOrEmpty(profile.Author)) //because typist
        {
            return false;
        }
        if (string.IsNullOrEmpty(profile.Operator))
        {
            return false;
        }

        if (string.IsNullOrEmpty(profile.Class))
        {
            return false;
        }

        // MinValue and MaxValue both count as an unset date.
        if(DateTime.MinValue == profile.CreateDate || DateTime.MaxValue == profile.CreateDate) // because independent
        {
            return false;
        }

        if (DateTime.MinValue == profile.EditDate || DateTime.MaxValue == profile.EditDate) // because independent
        {
            return false;
        }

        if (DateTime.MinValue == profile.FileCreateDate || DateTime.MaxValue == profile.FileCreateDate)
        {
            return false;
        }

        if (DateTime.MinValue == profile.FileEditDate || DateTime.MaxValue == profile.FileEditDate)
        {
            return false;
        }

        if(profile.IsCheckedOut)
        {
            // A checked-out profile is complete only when both the requester and the in-use user
            // are known and differ.
            if (string.IsNullOrEmpty(RequestUserId) || string.IsNullOrEmpty(profile.InUseBy) || profile.InUseBy.Equals(RequestUserId, StringComparison.InvariantCultureIgnoreCase))
            {
                // checked out by requestor: not in list view
                return false;
            }
        }

        // A current-user registry value can turn off posted profiles. When it reads as false,
        // every profile is treated as incomplete; "1" is the default when the value is absent.
        if (RegistryHandler.GetStringValue(Registry.CurrentUser, "Software\\weldaVo\\Work\\10.0\\Client\\", "UseProfileFromWeb", "1").ToBoolean(out bool bValue) && !bValue)
        {
            return false;
        }

        return true;
     }
   }
}
