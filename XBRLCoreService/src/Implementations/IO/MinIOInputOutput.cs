/*
 * Implements the storage abstraction on one MinIO bucket, treating '/'-separated object keys as
 * paths and key prefixes as directories. Every operation goes through the MinioClient property,
 * which builds a client from environment variables and makes sure the bucket exists. Connection
 * failures are rethrown as XbrlCoreException with Forbidden, so the base ReadWithRecconnect and
 * WriteWithRecconnect retry them with doubling delays. The existence check and the listing swallow
 * other errors.
 */
using System.Net;

using global::Minio;
using global::Minio.DataModel;
using global::Minio.DataModel.Args;
using global::Minio.Exceptions;

using XBRLCoreException.Exceptions;

namespace XBRLCoreService.Implementations.IO
{
    public class MinIOInputOutput : InputOutput
    {
        /// <summary>
        /// Read once per instance. The null-forgiving operator only silences the compiler, so an
        /// unset variable leaves the name null.
        /// </summary>
        private readonly string backetName = Environment.GetEnvironmentVariable("MINIO_BUCKET")!;

        private IMinioClient minioClient = null!;

        public IMinioClient MinioClient
        {
            // Each get builds a new client and blocks on a BucketExists call, creating the bucket
            // when it is missing. Every operation therefore pays that extra round trip, and the
            // field is overwritten each time.
            get
            {
                minioClient = new MinioClient()
                    .WithEndpoint(Environment.GetEnvironmentVariable("MINIO_ADDRESS"))
                    .WithCredentials(Environment.GetEnvironmentVariable("MINIO_USER"),
                        Environment.GetEnvironmentVariable("MINIO_PASSWORD"))
                    .Build();

                var beArgs = new BucketExistsArgs()
                    .WithBucket(backetName);

                var bExist = minioClient.BucketExistsAsync(beArgs).ConfigureAwait(false).GetAwaiter().GetResult();

                if (!bExist)
                {
                    var mbArgs = new MakeBucketArgs()
                        .WithBucket(backetName);
                    minioClient.MakeBucketAsync(mbArgs)!.ConfigureAwait(false).GetAwaiter().GetResult();
                }
                return minioClient;
            }
        }

        public override string CurrentDirectory { get; set; } = string.Empty;
        public override string BaseDirectory => string.Empty;

        public override string Combine(params string[] paths)
        {
            // Path.Combine joins with '\\' on Windows, so backslashes become '/' to form object
            // keys; "a","b" gives "a/b".
            return Path.Combine(paths).Replace('\\', '/');
        }

        public override async Task<bool> FileExistsAsync(string path)
        {
            // Becomes true only when the callback receives the object's stream. A missing object,
            // or any error other than a connection failure, leaves it false.
            bool exists = false;
            try
            {
                var getObjectArgs = new GetObjectArgs()
                .WithBucket(backetName)
                .WithObject(path)
                .WithCallbackStream(s =>
                {
                    exists = true;
                });
                _ = await MinioClient.GetObjectAsync(getObjectArgs)!;
            }
            catch (ConnectionException)
            {
                throw new XbrlCoreException(HttpStatusCode.Forbidden, "Ошибка при подключении к MinIO. Проверьте MinIO");
            }
            catch (Exception)
            {
                exists = false;
            }

            return exists;
        }

        public override async Task<IEnumerable<string>> GetDirectoriesAsync(string path)
        {
            return await GetFilesAsync(path, true);
        }

        /// <summary>
        /// Same non-recursive listing as GetDirectoriesAsync, so only the first level of prefixes
        /// below the path is returned.
        /// </summary>
        public override async Task<IEnumerable<string>> GetAllDirectoriesAsync(string path)
        {
            return await GetFilesAsync(path, true);
        }

        public override async Task<IEnumerable<string>> GetFilesAsync(string path)
        {
            // Recursive, files only, so every object key under the prefix is returned at any
            // depth.
            return await GetFilesAsync(path, false, true);
        }

        private async Task<IEnumerable<string>> GetFilesAsync(string path, bool isDir, bool recursive = false)
        {
            // The added '/' stops prefix "a" from also matching keys under "ab/".
            if (!path.EndsWith('/'))
            {
                path += "/";
            }

            var listObjectsArgs = new ListObjectsArgs()
               .WithBucket(backetName)
               .WithPrefix(path)
               .WithRecursive(recursive);

            var items = new List<Item>();
            // An error other than a connection failure ends the listing quietly and keeps the
            // items already collected.
            try
            {
                await foreach (var item in MinioClient.ListObjectsEnumAsync(listObjectsArgs))
                {
                    items.Add(item);
                }
            }
            catch (ConnectionException) 
            {
                throw new XbrlCoreException(HttpStatusCode.Forbidden, "Ошибка при подключении к MinIO. Проверьте MinIO");
            }
            catch (Exception)
            { }

            // Without recursion, sub-prefixes come back flagged IsDir. For keys "r/a.xml" and
            // "r/s/b.xml" under "r/", files give "r/a.xml" and directories give "r/s/".
            return items.Where(x => x.IsDir == isDir)
                        .Select(x => x.Key)
                        .ToArray();
        }

        public override async Task WriteStreamToFileAsync(string path, Stream value, long? length = null)
        {
            await WriteWithRecconnect(path, value, async (path, value, length) =>
            {
                try
                {
                    // The object size must be known up front: an explicit length if given,
                    // otherwise value.Length.
                    var putObjectArgs = new PutObjectArgs()
                    .WithBucket(backetName)
                    .WithObjectSize(length ?? value.Length)
                    .WithObject(path)
                    .WithStreamData(value);

                    _ = await MinioClient.PutObjectAsync(putObjectArgs)!;
                }
                catch (ConnectionException) 
                {
                    throw new XbrlCoreException(HttpStatusCode.Forbidden, "Ошибка при подключении к MinIO. Проверьте MinIO");
                }
            }, length);            
        }

        public override async Task DeleteFileAsync(string path)
        {
            var removeObjectArgs = new RemoveObjectArgs()
                    .WithBucket(backetName)
                    .WithObject(path);
            // Connection failures here are neither mapped nor retried.
            await MinioClient.RemoveObjectAsync(removeObjectArgs)!;
        }

        public override string GetFullDirectoryName(string fileName)
        {
            // Keeps the text before the last '/', so "r/s/b.xml" gives "r/s". A name with no '/'
            // makes LastIndexOf return -1, and Substring then throws.
            return fileName.Substring(0, fileName.LastIndexOf('/'));
        }

        public override string GetFullPath(string path)
        {
            if (path.StartsWith("taxonomies/"))
            {
                return path;
            }

            string[] partPath = path.Split('/');
            // Each ".." segment, wherever it sits, drops one trailing segment of CurrentDirectory.
            // With "a/b/c" and "../../x.xsd", two are dropped, giving "a/x.xsd". More ".." than
            // segments leaves no prefix.
            int countSteps = partPath.Where(x => x.Equals("..", StringComparison.InvariantCulture)).Count();
            if (countSteps == 0)
            {
                return string.IsNullOrEmpty(CurrentDirectory) ? path : CurrentDirectory + "/" + path;
            }
            string[] currentDirs = CurrentDirectory.Split(new char[] { '/', '\\' });
            // Segments are joined in order, so a segment name already in the kept prefix is still
            // kept in the result.
            return string.Join('/', Enumerable.Concat(currentDirs.Take(currentDirs.Length - countSteps), partPath.Where(x => !x.Equals("..", StringComparison.InvariantCulture))));
        }

        public override async Task<Stream> ReadAsync(string path)
        {
            return await ReadWithRecconnect(path, async path =>
            {
                // A fresh buffer is used on each attempt. The callback copies the whole object
                // into it and rewinds it, so callers read from the start.
                Stream file = new MemoryStream();
                try
                {
                    var getObjectArgs = new GetObjectArgs()
                        .WithBucket(backetName)
                        .WithObject(path)
                        .WithCallbackStream(s =>
                        {
                            s.CopyTo(file);
                            file.Seek(0, SeekOrigin.Begin);
                        });

                    _ = await MinioClient.GetObjectAsync(getObjectArgs)!;
                }
                catch (ConnectionException) 
                {
                    throw new XbrlCoreException(HttpStatusCode.Forbidden, "Ошибка при подключении к MinIO. Проверьте MinIO");
                }
                return file;
            });
        }

        public override char DirectorySeparatorChar => '/';

        public override async Task DeleteDirectoryAsync(string path)
        {
            // Gathers all object keys under the prefix recursively, then removes them in one bulk
            // request, or sends nothing when none exist.
            var files = (await GetFilesAsync(path, false, true)).ToList();

            if (files.Count > 0)
            {
                var removeObjectsArgs = new RemoveObjectsArgs()
                    .WithBucket(backetName)
                    .WithObjects(files);
                _ = await MinioClient.RemoveObjectsAsync(removeObjectsArgs)!;
            }
        }

        public override async Task CreateDirectoryAsync(string path)
        {
            // Creates the directory on the local file system, not in the bucket.
            await Task.Run(() => Directory.CreateDirectory(path));
        }

        public override string GetDirectoryName(string directoryPath) 
        {
            // Returns the text after the last '/', or the whole string when there is none; a trailing
            // '/' (folder keys as MinIO lists them) is ignored.
            directoryPath = directoryPath.TrimEnd(DirectorySeparatorChar);
            return directoryPath[(directoryPath.LastIndexOf(DirectorySeparatorChar) + 1)..];
        }
    }
}
