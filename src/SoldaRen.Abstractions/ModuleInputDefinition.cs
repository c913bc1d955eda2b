namespace SoldaRen.Abstractions;

/// <summary>
/// Describes a single user input field required by a diagnostic module.
/// </summary>
/// <param name="Key">Unique key identifying the input value.</param>
/// <param name="Label">Human-readable label displayed next to the input field.</param>
/// <param name="Placeholder">Optional placeholder/hint text shown when the field is empty.</param>
/// <param name="DefaultValue">Optional default value for the field.</param>
/// <param name="IsRequired">Whether this input is mandatory before running an action.</param>
/// <param name="Description">Optional longer description of the input.</param>
public sealed record ModuleInputDefinition(
    string Key,
    string Label,
    string Placeholder = "",
    string DefaultValue = "",
    bool IsRequired = false,
    string Description = "");
