using System.Collections.Concurrent;
using XBRLCoreException.Exceptions;

namespace XBRLCoreService.Helpers;

/// <summary>
/// Выполняет операции по одной на пару (имя, ключ).
/// </summary>
public sealed class SemaphoreManager
{
    public static SemaphoreManager Instance { get; } = new();

    private readonly ConcurrentDictionary<string, SemaphoreSlim> semaphores = new();

    private SemaphoreManager() { }

    /// <summary>
    /// Исключения, кроме BaseException, передаются через mapError, если он задан.
    /// </summary>
    public async Task<T> ExecuteWithSemaphoreAsync<T>(Func<Task<T>> action, string name, string? key = null,
        Func<Exception, BaseException>? mapError = null)
    {
        var semaphore = semaphores.GetOrAdd($"{name}\u001f{key}", _ => new SemaphoreSlim(1, 1));
        await semaphore.WaitAsync();
        try
        {
            return await action();
        }
        catch (Exception ex) when (mapError != null && ex is not BaseException)
        {
            throw mapError(ex);
        }
        finally
        {
            semaphore.Release();
        }
    }
}
