/*
 * Returns a module's action list as it stands at the moment of the call.
 */
namespace SoldaRen.Abstractions;

public interface IModuleDynamicActionsProvider
{
    IReadOnlyList<ModuleActionDefinition> GetCurrentActions();
}
