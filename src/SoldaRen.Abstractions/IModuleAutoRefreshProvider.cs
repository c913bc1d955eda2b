namespace SoldaRen.Abstractions;

/// <summary>
/// Optional interface that allows a diagnostic module to request an automatic refresh of its data at a configurable interval.
/// </summary>
public interface IModuleAutoRefreshProvider
{
    /// <summary>Whether the module currently wants automatic refreshes.</summary>
    bool IsAutoRefreshEnabled { get; }

    /// <summary>The ActionId to invoke on each refresh tick.</summary>
    string RefreshActionId { get; }

    /// <summary>Seconds between refreshes.</summary>
    int RefreshIntervalSeconds { get; }
}
