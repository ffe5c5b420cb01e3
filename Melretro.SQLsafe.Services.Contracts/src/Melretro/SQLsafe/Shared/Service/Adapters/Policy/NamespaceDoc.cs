// EditPolicy.cs imports this namespace and uses nothing from it; this declaration only makes the
// namespace exist so that its using directive compiles.
namespace Melretro.SQLsafe.Shared.Service.Adapters.Policy
{
}
