/*
 * Contract for a diagnostic module that describes itself, lists its actions, and runs one action,
 * chosen by id, asynchronously.
 */
namespace SoldaRen.Abstractions;

public interface IDiagnosticModule
{
    ModuleDefinition Definition { get; }

    IReadOnlyList<ModuleActionDefinition> Actions { get; }

    Task<ModuleExecutionResult> ExecuteAsync(
        string actionId,
        ModuleContext context,
        CancellationToken cancellationToken);
}
