/*
 * Wraps an IWDocument so that most of its members read or write the same member on the wrapped
 * object, meaning changes made through the wrapper land on that object. The wrapper adds three
 * things: a Server reference given at construction, a Workspace that is looked up once through
 * that server's REST workspace agent and then cached, and Custom13/Custom14 readers that return
 * data only when the wrapped object is the concrete iwObjects.WDocument. Clone builds a new
 * wrapper around a cloned inner document bound to the same server. WEmailWrapper derives from this
 * class and reuses all of this forwarding.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.WObjectWrappers
{
    public class WDocumentWrapper : IWDocument
    {
        /// <summary>
        /// Backing object for every forwarded member; set once by the constructor and never null
        /// afterwards.
        /// </summary>
        private readonly IWDocument _document;
        /// <summary>
        /// Cache for Workspace: null until a lookup returns a workspace, and left null after an
        /// empty or failed lookup so the next read tries again.
        /// </summary>
        private IWWorkspace _workspace;

        /// <summary>
        /// A null document or server throws ArgumentNullException, so no wrapper exists without
        /// both. Unlike the folder and email wrappers, this constructor leaves ServerName as the
        /// wrapped document has it.
        /// </summary>
        public WDocumentWrapper(IWDocument document, IWWeldaVoServer server)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
            Server = server ?? throw new ArgumentNullException(nameof(server));
        }

        /// <summary>
        /// Setters forward as well, so assigning a property here changes the wrapped document, and
        /// anyone else holding that document sees the new value.
        /// </summary>
        public string ID
        {
            get => _document.ID;
            set => _document.ID = value;
        }
        /// <summary>
        /// Members written with =&gt; alone, such as InternalID, ObjectType and EffectiveRights,
        /// are read-only on the wrapper and return the wrapped value on each read.
        /// </summary>
        public string InternalID => _document.InternalID;
        public WSTypes ObjectType => _document.ObjectType;
        public WSAccessRights EffectiveRights => _document.EffectiveRights;
        public string Database
        {
            get => _document.Database;
            set => _document.Database = value;
        }
        /// <summary>
        /// Fixed at construction; Workspace uses it to reach the REST workspace agent and Clone
        /// passes it to the new wrapper.
        /// </summary>
        public IWWeldaVoServer Server { get; }
        public string ServerName
        {
            get => _document.ServerName;
            set => _document.ServerName = value;
        }
        /// <summary>
        /// The argument is passed on as given, so the comparison rules are entirely those of the
        /// wrapped document.
        /// </summary>
        public bool HasSameID(IWObject wObject)
        {
            return _document.HasSameID(wObject);
        }

        public string Author
        {
            get => _document.Author;
            set => _document.Author = value;
        }
        public string Class
        {
            get => _document.Class;
            set => _document.Class = value;
        }
        public string SubClass
        {
            get => _document.SubClass;
            set => _document.SubClass = value;
        }
        public DateTime Activity_Date
        {
            get => _document.Activity_Date;
            set => _document.Activity_Date = value;
        }
        public DateTime CreateDate
        {
            get => _document.CreateDate;
            set => _document.CreateDate = value;
        }
        public DateTime EditDate
        {
            get => _document.EditDate;
            set => _document.EditDate = value;
        }
        public DateTime FileCreateDate => _document.FileCreateDate;
        public DateTime FileModifyDate
        {
            get => _document.FileModifyDate;
            set => _document.FileModifyDate = value;
        }

        public DateTime EditProfileTime
        {
            get => _document.EditProfileTime;
            set => _document.EditProfileTime = value;
        }
        public string Custom1
        {
            get => _document.Custom1;
            set => _document.Custom1 = value;
        }
        public string Custom2
        {
            get => _document.Custom2;
            set => _document.Custom2 = value;
        }
        public string DefaultSecurity
        {
            get => _document.DefaultSecurity;
            set => _document.DefaultSecurity = value;
        }
        public IWACLs documentSecurity
        {
            get => _document.documentSecurity;
            set => _document.documentSecurity = value;
        }
        public string Description
        {
            get => _document.Description;
            set => _document.Description = value;
        }
        public long DocNum
        {
            get => _document.DocNum;
            set => _document.DocNum = value;
        }
        public string DocExtension
        {
            get => _document.DocExtension;
            set => _document.DocExtension = value;
        }
        public bool HasAttachment
        {
            get => _document.HasAttachment;
            set => _document.HasAttachment = value;
        }
        public string Hash
        {
            get => _document.Hash;
            set => _document.Hash = value;
        }
        public bool Indexable
        {
            get => _document.Indexable;
            set => _document.Indexable = value;
        }
        public bool InUse
        {
            get => _document.InUse;
            set => _document.InUse = value;
        }
        public string in_use_by
        {
            get => _document.in_use_by;
            set => _document.in_use_by = value;
        }
        public bool IsCheckedOut
        {
            get => _document.IsCheckedOut;
            set => _document.IsCheckedOut = value;
        }
        public bool Is_Archived
        {
            get => _document.Is_Archived;
            set => _document.Is_Archived = value;
        }
        public bool Is_Declared
        {
            get => _document.Is_Declared;
            set => _document.Is_Declared = value;
        }
        public bool IsHiPaa
        {
            get => _document.IsHiPaa;
            set => _document.IsHiPaa = value;
        }
        public int IsLatest
        {
            get => _document.IsLatest;
            set => _document.IsLatest = value;
        }
        public bool IsMostRecentActivity
        {
            get => _document.IsMostRecentActivity;
            set => _document.IsMostRecentActivity = value;
        }
        public string IWL
        {
            get => _document.IWL;
            set => _document.IWL = value;
        }
        public string LastUser
        {
            get => _document.LastUser;
            set => _document.LastUser = value;
        }
        public string Latest
        {
            get => _document.Latest;
            set => _document.Latest = value;
        }
        public string Operator 
        {
            get => _document.Operator;
            set => _document.Operator = value;
        }
        public long Size
        {
            get => _document.Size;
            set => _document.Size = value;
        }
        public string content_type
        {
            get => _document.content_type;
            set => _document.content_type = value;
        }
        public string Type
        {
            get => _document.Type;
            set => _document.Type = value;
        }
        public string NativeType
        {
            get => _document.NativeType;
            set => _document.NativeType = value;
        }
        public int NativeTypeIndex
        {
            get => _document.NativeTypeIndex;
            set => _document.NativeTypeIndex = value;
        }
        public long VersionNumber
        {
            get => _document.VersionNumber;
            set => _document.VersionNumber = value;
        }
        public string VirtualID
        {
            get => _document.VirtualID;
            set => _document.VirtualID = value;
        }
        /// <summary>
        /// VirtualDocumentType and the online/offline virtual flags are read-only here, even though
        /// IsVirtual further down can be set.
        /// </summary>
        public IWEnumVirtualDocumentType VirtualDocumentType => _document.VirtualDocumentType;
        public bool IsOnlineVirtual => _document.IsOnlineVirtual;
        public bool IsOfflineVirtual => _document.IsOfflineVirtual;
        /// <summary>
        /// Returns the cached workspace wrapper, fetching it on the first read; it can return null
        /// when the lookup yields nothing or throws.
        /// </summary>
        public IWWorkspace Workspace
        {
            get
            {
                try
                {
                    // The REST call runs only while nothing is cached, so after one success later
                    // reads return the same wrapper without another call.
                    if (_workspace == null)
                    {
                        // The key is built from Database and workspace_id as read from the wrapped
                        // document at call time, so changing workspace_id before the first read
                        // changes which workspace is fetched, while changing it afterwards leaves
                        // the cached one in place.
                        var workspace = Server.RestAgency.WorkspaceAgent.GetWorkspaceProperties(
                            new iwObjects.WObject(_document.Database, _document.workspace_id));
                        // A null result is not cached; for example, a document whose workspace the
                        // agent does not return keeps _workspace null, and every later read
                        // repeats the lookup.
                        if (workspace != null)
                        {
                            // The raw workspace is wrapped with this document's Server before it
                            // is cached.
                            _workspace = new WWorkspaceWrapper(workspace, Server);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the lookup or the wrapping is logged with the Fatal type
                    // and not rethrown here; the getter then returns null unless an earlier read
                    // had already cached a workspace.
                    Utilities.Log.PublishException(Utilities.ExceptionType.Fatal,ex);
                }

                return _workspace;
            }
        }

        public string Custom13
        {
            get
            {
                // Custom13 is read only from the concrete iwObjects.WDocument; for any other
                // IWDocument implementation the property returns an empty string rather than null.
                if (_document is iwObjects.WDocument document)
                {
                    return document.Custom13 ;
                }

                return string.Empty;
            }
        }

        public string Custom14
        {
            get
            {
                // Same rule as Custom13: a wrapped object of another type gives an empty string.
                if (_document is iwObjects.WDocument document)
                {
                    return document.Custom14;
                }

                return string.Empty;
            }
        }

        public string workspace_id
        {
            get => _document.workspace_id;
            set => _document.workspace_id = value;
        }
        public string workspace_name
        {
            get => _document.workspace_name;
            set => _document.workspace_name = value;
        }
        public WSTypes WSType
        {
            get => _document.WSType;
            set => _document.WSType = value;
        }
        public IWAdditionalProperties AdditionalProperties
        {
            get => _document.AdditionalProperties;
            set => _document.AdditionalProperties = value;
        }
        public IWOptionKeys Operations
        {
            get => _document.Operations;
            set => _document.Operations = value;
        }
        public bool IsVirtual
        {
            get => _document.IsVirtual;
            set => _document.IsVirtual = value;
        }
        public string FilePath
        {
            get => _document.FilePath;
            set => _document.FilePath = value;
        }
        public string Parent_ID
        {
            get => _document.Parent_ID;
            set => _document.Parent_ID = value;
        }
        public string checkout_path
        {
            get => _document.checkout_path;
            set => _document.checkout_path = value;
        }
        public string checkout_location
        {
            get => _document.checkout_location;
            set => _document.checkout_location = value;
        }
        public DateTime checkout_due_date
        {
            get => _document.checkout_due_date;
            set => _document.checkout_due_date = value;
        }
        public DateTime checkout_date
        {
            get => _document.checkout_date;
            set => _document.checkout_date = value;
        }
        public string checkout_comments
        {
            get => _document.checkout_comments;
            set => _document.checkout_comments = value;
        }
        public bool Track_Change
        {
            // Reading Track_Change is possible only inside this class and always yields false
            // without asking the wrapped document; the public setter still writes through.
            private get => false;
            set => _document.Track_Change = value;
        }
        public WSProfileAttributeID[] RequiredFields
        {
            get => _document.RequiredFields;
            set => _document.RequiredFields = value;
        }
        public IWEnumDocumentType DocumentType
        {
            get => _document.DocumentType;
            set => _document.DocumentType = value;
        }
        /// <summary>
        /// HttpLink and the checked-out flags below are read-only pass-throughs, evaluated on the
        /// wrapped document at every read.
        /// </summary>
        public string HttpLink  => _document.HttpLink;
        public bool IsDocumentCheckedOutByMe  => _document.IsDocumentCheckedOutByMe;
        public bool IsDocumentCheckedOutByMeAtThisDevice  => _document.IsDocumentCheckedOutByMeAtThisDevice;
        public bool IsCheckedout2CurrentLocation  => _document.IsCheckedout2CurrentLocation ;
        public void ResetTrackChanges()
        {
            _document.ResetTrackChanges();
        }

        /// <summary>
        /// Attribute access by ID, change tracking and operation checks go straight to the wrapped
        /// document, so their rules and results are its own.
        /// </summary>
        public void SetAttributeByID(WSProfileAttributeID Attribute, object pVal)
        {
            _document.SetAttributeByID(Attribute, pVal);
        }

        public object GetAttributeValueByID(WSProfileAttributeID Attribute)
        {
            return _document.GetAttributeValueByID(Attribute);
        }

        public bool IsAttributeValueChanged(WSProfileAttributeID Attribute)
        {
            return _document.IsAttributeValueChanged(Attribute);
        }

        public bool IsOperationAllowed(IWEnumFileOperation op)
        {
            return _document.IsOperationAllowed(op);
        }

        public bool IsOperationAllowed(IWEnumFileOperation op, bool skipDeclaredCheck)
        {
            return _document.IsOperationAllowed(op, skipDeclaredCheck);
        }

        public void Clone(IWDocument wDoc)
        {
        }

        /// <summary>
        /// The wrapped document clones itself first, then the copy gets a fresh wrapper with the
        /// same Server; that wrapper has an empty workspace cache, so its first Workspace read does
        /// its own lookup.
        /// </summary>
        public IWDocument Clone()
        {
            return new WDocumentWrapper(_document.Clone(), Server);
        }

        public bool MakeOffline()
        {
            return _document.MakeOffline();
        }

        public bool HasWorkSiteLink  => _document.HasWorkSiteLink;
        public bool IsCompoundFile  => _document.IsCompoundFile;
        public string New_CheckoutPath
        {
            get => _document.New_CheckoutPath;
            set => _document.New_CheckoutPath = value;
        }

        /// <summary>
        /// InheritiMangeLink, UpdatePropertyByProfile and UpdateEnumFileType hand the caller's
        /// IWDocument on unchanged, so passing a wrapper gives the wrapper itself, not its inner
        /// document, to the wrapped object.
        /// </summary>
        public void InheritiMangeLink(IWDocument wDoc)
        {
            _document.InheritiMangeLink(wDoc);
        }

        public bool MissedRequiredFields => _document.MissedRequiredFields;

        public void UpdatePropertyByProfile(IWDocument wDoc)
        {
            _document.UpdatePropertyByProfile(wDoc);
        }

        public void UpdateEnumFileType(IWDocument wDoc)
        {
            _document.UpdateEnumFileType(wDoc);
        }

        /// <summary>
        /// Both document-mode switches return the wrapped document's result unchanged.
        /// </summary>
        public bool SetAsWorkOleLinkDocument()
        {
            return _document.SetAsWorkOleLinkDocument();
        }

        public bool SetAsNormalDocument()
        {
            return _document.SetAsNormalDocument();
        }
    }
}
