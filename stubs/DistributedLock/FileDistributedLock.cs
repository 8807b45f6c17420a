// Stand-in for DistributedLock.FileSystem (not served): a lock held as a file of the lock's name,
// open with FileShare.None, for as long as the handle lives.
namespace Medallion.Threading.FileSystem;

public class FileDistributedLock : IDistributedLock
{
    private readonly string _path;

    public FileDistributedLock(DirectoryInfo directory, string name)
    {
        Name = name;
        // The name is joined to the directory as it stands, and the directory is not created here.
        // The library instead turns the name into a valid file name and creates the directory when
        // it is missing.
        _path = Path.Combine(directory.FullName, name);
    }

    public string Name { get; }

    public IDistributedSynchronizationHandle? TryAcquire(TimeSpan timeout = default, CancellationToken cancellationToken = default) =>
        TryAcquireAsync(timeout, cancellationToken).AsTask().GetAwaiter().GetResult();

    public IDistributedSynchronizationHandle Acquire(TimeSpan? timeout = null, CancellationToken cancellationToken = default) =>
        AcquireAsync(timeout, cancellationToken).AsTask().GetAwaiter().GetResult();

    public ValueTask<IDistributedSynchronizationHandle?> TryAcquireAsync(TimeSpan timeout = default, CancellationToken cancellationToken = default) =>
        TryAcquireCoreAsync(timeout, cancellationToken);

    public async ValueTask<IDistributedSynchronizationHandle> AcquireAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default) =>
        await TryAcquireCoreAsync(timeout, cancellationToken) ?? throw new TimeoutException($"Timed out waiting for the lock {Name}.");

    /// <summary>
    /// Retries until the file is held or the timeout passes; no timeout waits as long as it takes.
    /// </summary>
    private async ValueTask<IDistributedSynchronizationHandle?> TryAcquireCoreAsync(TimeSpan? timeout, CancellationToken cancellationToken)
    {
        var deadline = timeout.HasValue ? DateTime.UtcNow + timeout.Value : DateTime.MaxValue;
        while (true)
        {
            try
            {
                return new Handle(new FileStream(_path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
            }
            catch (IOException) when (DateTime.UtcNow < deadline)
            {
                await Task.Delay(10, cancellationToken);
            }
            catch (IOException)
            {
                return null;
            }
        }
    }

    private sealed class Handle : IDistributedSynchronizationHandle
    {
        private readonly FileStream _file;

        public Handle(FileStream file)
        {
            _file = file;
        }

        public CancellationToken HandleLostToken => CancellationToken.None;

        public void Dispose() => _file.Dispose();

        public ValueTask DisposeAsync() => _file.DisposeAsync();
    }
}
