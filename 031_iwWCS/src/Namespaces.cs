// Namespaces that 031's files import but from which they read nothing; declared so the using
// directives resolve without referencing the libraries that hold them.
namespace DocumentManagement.Base
{
}

namespace Interop.TORDETORLib
{
}

namespace IManExServer.ExtensionMethods
{
}
