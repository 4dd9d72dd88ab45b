// A namespace 014's files import but from which they read nothing; declared so the using
// directive resolves without referencing the library that holds it.
namespace iManService
{
}
