// Namespace imported by Dranonor.BaseApp. BaseApp uses none of its members, so it is declared
// empty.
namespace TorveLin.Passive
{
}
