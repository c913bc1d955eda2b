namespace SoldaRen.Abstractions;

/// <summary>
/// Definiuje akcje dostepna dla modulu.
/// </summary>
public sealed record ModuleActionDefinition(
    string Id,
    string DisplayName,
    string Description,
    bool RequiresAdmin = false);
