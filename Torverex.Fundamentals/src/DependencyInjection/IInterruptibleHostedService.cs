using Microsoft.Extensions.Hosting;

namespace Torverex.Fundamentals.DependencyInjection;

/// <summary>
/// A hosted service that can be paused and continued along with its host (service pause/continue).
/// </summary>
public interface IInterruptibleHostedService : IHostedService {
    /// <summary>
    /// Pauses the service.
    /// </summary>
    void Pause();

    /// <summary>
    /// Continues the paused service.
    /// </summary>
    void Continue();
}
