/*
 * Implements disk-based input and output with System.IO: existence checks, directory creation and
 * deletion, recursive listings, path helpers, and copying streams to and from files. Most async
 * members wrap a synchronous System.IO call in an already-completed task, so the work is done
 * before they return. The write and read members each build a local function that opens the file
 * and turns any IOException into an XbrlCoreException with a Forbidden status. They pass that
 * function to WriteWithRecconnect or ReadWithRecconnect.
 */
using System.Net;
using XBRLCoreException.Exceptions;

namespace XBRLCoreService.Implementations.IO
{
    public class FileInputOutput : InputOutput
    {
        /// <summary>
        /// Reads and writes the process-wide working directory, so setting it changes relative path
        /// resolution for the whole application.
        /// </summary>
        public override string CurrentDirectory
        {
            get => Environment.CurrentDirectory;
            set => Environment.CurrentDirectory = value;
        }
        
        public override string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;
        
        public override string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        /// <summary>
        /// Does nothing when the folder already exists; otherwise Directory.CreateDirectory also
        /// creates any missing parent folders.
        /// </summary>
        public override async Task CreateDirectoryAsync(string path)
        {
            if (!await DirectoryExistsAsync(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        
        public override async Task DeleteDirectoryAsync(string path)
        {
            if (await DirectoryExistsAsync(path))
            {
                // The true argument deletes the folder together with all its files and subfolders.
                Directory.Delete(path, true);
            }
        }
        
        public override async Task DeleteFileAsync(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Путь не может быть null или пустым.", nameof(path));
            }

            // A missing file raises FileNotFoundException rather than being ignored, unlike the
            // directory methods, which skip a missing folder.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Файл не найден.", path);
            }

            await Task.Run(() => File.Delete(path));
        }
        
        public override async Task<bool> DirectoryExistsAsync(string path)
        {
            return await Task.FromResult(Directory.Exists(path));
        }

        public override async Task<bool> FileExistsAsync(string path)
        {
            return await Task.FromResult(File.Exists(path));
        }
        
        /// <summary>
        /// Returns full paths of files at every depth below the folder, not only its direct
        /// children.
        /// </summary>
        public override async Task<IEnumerable<string>> GetFilesAsync(string path)
        {
            return await Task.FromResult(Directory.GetFiles(path, "*.*", SearchOption.AllDirectories));
        }
        
        public override async Task WriteStreamToFileAsync(string path, Stream value, long? length = default)
        {
            try
            {
                async Task WriteAsync(string innerPath, Stream innerValue, long? innerLength)
                {
                    try
                    {
                        var directoryName = GetFullDirectoryName(innerPath);
                        await CreateDirectoryAsync(directoryName);
                        // FileMode.Create overwrites an existing file or creates a new one, so the
                        // file ends up with exactly the copied content.
                        using (var fileStream = new FileStream(innerPath, FileMode.Create))
                        {
                            // A seekable source is rewound so the whole stream is written even if
                            // it was read earlier; a non-seekable one is copied from its current
                            // position.
                            if (innerValue.CanSeek)
                            {
                                innerValue.Seek(0, SeekOrigin.Begin);
                            }

                            await innerValue.CopyToAsync(fileStream);
                        }
                    }
                    catch (IOException ex)
                    {
                        throw new XbrlCoreException(HttpStatusCode.Forbidden, ex.Message);
                    }
                }

                await WriteWithRecconnect(path, value, WriteAsync);
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Gives the parent folder of a file path, for example "/data/a/b.xml" gives "/data/a"; the
        /// write path creates that folder first.
        /// </summary>
        public override string GetFullDirectoryName(string fileName)
        {
            return Path.GetDirectoryName(fileName);
        }
        
        /// <summary>
        /// Despite the name, returns the last segment of a directory path, for example "/data/a/b"
        /// gives "b".
        /// </summary>
        public override string GetDirectoryName(string directoryPath)
        {
            return Path.GetFileName(directoryPath);
        }

        public override string GetFullPath(string path)
        {
            return Path.GetFullPath(path);
        }
        
        public override async Task<Stream> ReadAsync(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Путь не может быть null или пустым.", nameof(path));
            }

            // These checks run outside the inner try, so a FileNotFoundException here reaches the
            // caller as is and is not turned into a Forbidden error.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Файл не найден.", path);
            }

            try
            {
                async Task<Stream> ReadWithReconnectAsync(string innerPath) {
                    FileStream stream;
                    try
                    {
                        // Opened read-only for asynchronous I/O with FileShare.Read, so other
                        // readers can open the file while it is held; the caller owns the returned
                        // stream and must dispose it.
                        stream = new FileStream(innerPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true);
                        await Task.FromResult(stream);
                    }
                    catch (IOException ex)
                    {
                        throw new XbrlCoreException(HttpStatusCode.Forbidden, ex.Message);
                    }

                    return stream;
                }

                return await ReadWithRecconnect(path, ReadWithReconnectAsync);
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Lists only the immediate subfolders; GetAllDirectoriesAsync below lists them at every
        /// depth.
        /// </summary>
        public override async Task<IEnumerable<string>> GetDirectoriesAsync(string path)
        {
            return await Task.FromResult(Directory.GetDirectories(path));
        }
        
        public override async Task<IEnumerable<string>> GetAllDirectoriesAsync(string path)
        {
            return await Task.FromResult(Directory.GetDirectories(path, "*", SearchOption.AllDirectories));
        }
    }
}
