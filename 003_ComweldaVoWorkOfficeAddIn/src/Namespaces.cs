// Namespaces that 003's and the hosts' (004-008, which link this file) files import but from which they read nothing; declared so the using
// directives resolve without referencing libraries that hold them.
namespace weldaVo.HostAddIn.WorkOfficeAddin.Patcher
{
}

namespace weldaVo.iwAddinObjects
{
}

namespace weldaVo.Sites
{
}

namespace weldaVo.Win32
{
}

namespace weldaVo.iwBasCmds
{
}

namespace weldaVo.iwIntegratedAppObjects
{
}

namespace weldaVo.Work.Integration.Objects.Interfaces
{
}

namespace weldaVo.Work.Integration.Objects.UI.Dialogues
{
}

namespace weldaVo.Work.Integration.Objects.OfficeTypes
{
}

namespace weldaVo.AddInRes
{
}

namespace weldaVo.Work.Tools.WorkSpaces
{
}

namespace weldaVo.Common.Model
{
}

namespace Com.weldaVo.Work.Integration.Objects
{
}

namespace weldaVo.iwMenu
{
}

namespace IWWork.WeldaVo.Core.Common
{
}

namespace Com.weldaVo.Common
{
}

namespace weldaVo.iwto
{
}

namespace weldaVo.iwExtensibility
{
}

namespace Com.weldaVo.iwExtensibility
{
}

namespace Com.weldaVo.MVAddinInterfaces
{
}

namespace weldaVo.IWFacades
{
}

namespace weldaVo.Work.Integration.Patchers
{
}
