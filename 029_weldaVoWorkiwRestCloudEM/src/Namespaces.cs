// Namespaces that 029's files import but from which they read nothing; declared so the using
// directives resolve without referencing the libraries that hold them.
namespace weldaVo.Work.Utilities
{
}

namespace IWSynchronousWorkItem
{
}
