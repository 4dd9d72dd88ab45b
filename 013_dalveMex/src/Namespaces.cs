// Namespaces that 013's files import but from which they read nothing; declared so the using
// directives resolve without referencing the libraries that hold them.
namespace weldaVo.Common.Utils
{
}

namespace weldaVo.iwObjects.Common
{
}

namespace weldaVo.iwFilePicker
{
}
