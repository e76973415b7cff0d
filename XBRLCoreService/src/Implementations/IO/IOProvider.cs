/*
 * Picks the single storage backend the service uses from the REPOSITORY_TYPE environment variable,
 * and exposes it as IO together with an IsLocal flag. Each property parses the variable once
 * through Lazy, so a change made after first access is not seen.
 */
namespace XBRLCoreService.Implementations.IO
{
    public static class IOProvider
    {
        /// <summary>
        /// All three backends are constructed when the class is first used, whichever one is later
        /// chosen.
        /// </summary>
        private static readonly Dictionary<RepositoryType, InputOutput> inputOutputProviders = 
            new Dictionary<RepositoryType, InputOutput>
            {
                { RepositoryType.Local,  new FileInputOutput() },
                { RepositoryType.Minio, new MinIOInputOutput() },
                { RepositoryType.Gluster, new GlusterInputOutput() }
            };

        private static readonly Lazy<InputOutput> lazyInputOutputProvider = new Lazy<InputOutput>(() => InitializeProvider());
        private static readonly Lazy<RepositoryType> cachedRepositoryType = new Lazy<RepositoryType>(() =>
        {
            var repositoryType = Environment.GetEnvironmentVariable("REPOSITORY_TYPE");
            if (!string.IsNullOrEmpty(repositoryType) && Enum.TryParse<RepositoryType>(repositoryType, out var parsedRepositoryType))
            {
                return parsedRepositoryType;
            }
            return RepositoryType.Local;
        });

        private static InputOutput InitializeProvider()
        {
            string? repositoryType = Environment.GetEnvironmentVariable("REPOSITORY_TYPE");
            // Parsing is case-sensitive. "Minio" selects MinIO, while "minio", an unset variable
            // or unknown text falls back to Local.
            if (Enum.TryParse(repositoryType, out RepositoryType test) &&
                inputOutputProviders.TryGetValue(test, out var provider))
            {
                return provider;
            }

            return inputOutputProviders[RepositoryType.Local];
        }

        public static InputOutput IO => lazyInputOutputProvider.Value;

        public static bool IsLocal => cachedRepositoryType.Value == RepositoryType.Local;        
    }
}
