namespace SoldaRen.Abstractions;

/// <summary>
/// Static metadata describing a module, shown in the host.
/// </summary>
/// <param name="Id">Stable plugin identifier.</param>
/// <param name="DisplayName">Short user-facing name.</param>
/// <param name="Category">Logical category used by the host for grouping.</param>
/// <param name="Description">Human-readable explanation of what the tool does.</param>
/// <param name="IconGlyph">Icon marker rendered by the host.</param>
/// <param name="RequiresAdmin">
/// Indicates whether elevated privileges are recommended or required.
/// </param>
public sealed record ModuleDefinition(
    string Id,
    string DisplayName,
    string Category,
    string Description,
    string IconGlyph,
    bool RequiresAdmin = false);
