using System.Collections.Concurrent;
using System.Collections.Immutable;
using XBRLCoreException.Exceptions;

namespace XBRLCoreService.Helpers;

/// <summary>
/// Выполняет операции по одной на пару (имя, ключ). Вложенный вызов с той же парой в том же
/// асинхронном потоке выполняется сразу, без повторного ожидания.
/// </summary>
public sealed class SemaphoreManager
{
    public static SemaphoreManager Instance { get; } = new();

    private readonly ConcurrentDictionary<string, SemaphoreSlim> semaphores = new();
    private readonly AsyncLocal<ImmutableHashSet<string>> held = new();

    private SemaphoreManager() { }

    /// <summary>
    /// Исключения, кроме BaseException, передаются через mapError, если он задан.
    /// </summary>
    public async Task<T> ExecuteWithSemaphoreAsync<T>(Func<Task<T>> action, string name, string? key = null,
        Func<Exception, BaseException>? mapError = null)
    {
        var id = $"{name}\u001f{key}";
        var heldNow = held.Value ?? ImmutableHashSet<string>.Empty;
        var semaphore = heldNow.Contains(id) ? null : semaphores.GetOrAdd(id, _ => new SemaphoreSlim(1, 1));

        if (semaphore != null)
        {
            await semaphore.WaitAsync();
            held.Value = heldNow.Add(id);
        }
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
            if (semaphore != null)
            {
                held.Value = heldNow;
                semaphore.Release();
            }
        }
    }
}
