using System.Net;

using XBRLCoreException.Exceptions;

namespace XBRLCoreService.Implementations.IO
{
    public abstract class InputOutput
    {
        /// <summary>
        /// Upper bound in milliseconds for the doubling retry wait.
        /// </summary>
        private const int MAXCONNECTIONDELAY = 16000;

        /// <summary>
        /// Checks whether the specified file exists
        /// </summary>
        /// <param name="path"> Path to the file </param>
        /// <returns> True - if the file exists, otherwise - False </returns>
        public abstract Task<bool> FileExistsAsync(string path);

        /// <summary>
        /// Checks whether the specified path is a directory
        /// </summary>
        /// <param name="path"> Path </param>
        /// <returns> True - if the specified path is a directory, otherwise - False </returns>
        public virtual Task<bool> DirectoryExistsAsync(string path)
        {
            // Default treats every path as an existing directory; providers override it where they
            // can check.
            return Task.FromResult(true);
        }

        public abstract Task<IEnumerable<string>> GetFilesAsync(string path);
        public abstract Task DeleteFileAsync(string path);

        public abstract Task<IEnumerable<string>> GetDirectoriesAsync(string path);
        public abstract Task<IEnumerable<string>> GetAllDirectoriesAsync(string path);

        public abstract Task CreateDirectoryAsync(string path);
        public abstract Task DeleteDirectoryAsync(string path);

        /// <summary>
        /// Seconds from RECONNECT_DELAY, or 2 when unset or not an integer, converted to
        /// milliseconds; for example "3" gives 3000.
        /// </summary>
        public int GetConnectionDelay => (int.TryParse(Environment.GetEnvironmentVariable("RECONNECT_DELAY"), out int val) ? val : 2) * 1000;

        /// <summary>
        /// Retries only on XbrlCoreException, doubling the wait each time while it stays at or
        /// below 16000 ms; with the default 2000 the waits are 2000, 4000, 8000 and 16000, four
        /// attempts in all. Any other exception is rethrown at once.
        /// </summary>
        public async Task WriteWithRecconnect(string path, Stream value, Func<string, Stream, long?, Task> write, long? length = null)
        {
            string connectionErrorMessage = "Ошибка при записи файла";
            int writeTime = Math.Min(GetConnectionDelay, MAXCONNECTIONDELAY);

            while (writeTime <= MAXCONNECTIONDELAY)
            {
                try
                {
                    await write(path, value, length);
                    return;
                }
                catch (XbrlCoreException ex)
                {
                    if (writeTime <= MAXCONNECTIONDELAY)
                    {
                        // The underlying message is kept only when the wait is exactly 16000,
                        // which happens if the start delay times a power of two lands on it or the
                        // start delay is capped there; otherwise the generic message is thrown.
                        if (writeTime == MAXCONNECTIONDELAY)
                        {
                            connectionErrorMessage = ex.Message;
                        }
                        await Task.Delay(writeTime);
                    }
                }
                catch
                {
                    throw;
                }
                if (writeTime == 0)
                {
                    break;
                }
                writeTime *= 2;
            }
            // Reached only after every attempt failed with XbrlCoreException.
            throw new XbrlCoreException(HttpStatusCode.Forbidden, connectionErrorMessage);
        }

        /// <summary>
        /// Same retry schedule as WriteWithRecconnect, returning the first stream that the read
        /// delegate produces.
        /// </summary>
        public async Task<Stream> ReadWithRecconnect(string path, Func<string, Task<Stream>> read)
        {
            string connectionErrorMessage = "ошибка при чтении файла";
            int readtTime = Math.Min(GetConnectionDelay, MAXCONNECTIONDELAY);

            while (readtTime <= MAXCONNECTIONDELAY)
            {
                try
                {
                    return await read(path);
                }
                catch (XbrlCoreException ex)
                {
                    if (readtTime <= MAXCONNECTIONDELAY)
                    {
                        if (readtTime == MAXCONNECTIONDELAY)
                        {
                            connectionErrorMessage = ex.Message;
                        }
                        await Task.Delay(readtTime);
                    }
                }
                catch
                {
                    throw;
                }
                if (readtTime == 0)
                {
                    break;
                }
                readtTime *= 2;
            }
            throw new XbrlCoreException(HttpStatusCode.Forbidden, connectionErrorMessage);
        }

        /// <summary>
        /// The base directory that the service application was started from
        /// </summary>
        public virtual string BaseDirectory { get; }

        /// <summary>
        /// Current directory
        /// </summary>
        public virtual string CurrentDirectory { get; set; }

        public abstract Task WriteStreamToFileAsync(string path, Stream value, long? length = null);

        /// <summary>
        /// Combines the specified strings into a path.
        /// </summary>
        /// <param name="paths"> String to join </param>
        /// <returns> Returns the concatenated path </returns>
        public abstract string Combine(params string[] paths);

        /// <summary>
        /// DirectorySeparatorChar
        /// </summary>
        public virtual char DirectorySeparatorChar { get; }

        public abstract string GetFullDirectoryName(string fileName);
        public abstract string GetDirectoryName(string fileName);
        public abstract string GetFullPath(string path);
        public abstract Task<Stream> ReadAsync(string path);
    }
}
