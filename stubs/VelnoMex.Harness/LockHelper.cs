/*
 * Stand-in for VelnoMex.Harness.Tasks.LockHelper, a library of the maker outside this program that
 * is not served. Only the members that 010's StaticSqlHelper calls: waiting on and releasing a
 * SemaphoreSlim that guards a table.
 */
namespace VelnoMex.Harness.Tasks;

public static class LockHelper
{
    /// <summary>Waits for the lock, runs the action and releases the lock again, also on error.</summary>
    public static async Task ExecuteWithLockAsync(SemaphoreSlim lockObject, Func<Task> action)
    {
        await lockObject.WaitAsync();
        try
        {
            await action();
        }
        finally
        {
            lockObject.Release();
        }
    }

    /// <summary>Waits at most <paramref name="timeoutMilliseconds"/> for the lock; false when it was not granted.</summary>
    public static Task<bool> RequestLockAsync(SemaphoreSlim lockObject, int timeoutMilliseconds)
    {
        return lockObject.WaitAsync(timeoutMilliseconds);
    }

    /// <summary>Releases a lock granted by <see cref="RequestLockAsync"/>.</summary>
    public static void FreeLock(SemaphoreSlim lockObject)
    {
        lockObject.Release();
    }
}
