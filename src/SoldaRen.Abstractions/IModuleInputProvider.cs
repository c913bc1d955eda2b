namespace SoldaRen.Abstractions;

/// <summary>
/// Optional interface that diagnostic modules implement to declare the input fields they need from the user.
/// </summary>
public interface IModuleInputProvider
{
    /// <summary>Input fields required before any action in this module can run.</summary>
    IReadOnlyList<ModuleInputDefinition> InputDefinitions { get; }
}
