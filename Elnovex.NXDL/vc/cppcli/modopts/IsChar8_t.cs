/*
 * Declares an empty internal marker class with no members or behavior.
 */
namespace vc.cppcli.modopts
{
internal class IsChar8_t
{
}
}
