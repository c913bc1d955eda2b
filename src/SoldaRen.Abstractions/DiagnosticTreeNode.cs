using System.Collections.Generic;

namespace SoldaRen.Abstractions;

/// <summary>
/// Reprezentuje wezel drzewa diagnostycznego.
/// </summary>
public sealed record DiagnosticTreeNode(
    string Name,
    IReadOnlyList<string> Values,
    IReadOnlyList<DiagnosticTreeNode> Children,
    string Icon = "",
    bool IsExpanded = false);
