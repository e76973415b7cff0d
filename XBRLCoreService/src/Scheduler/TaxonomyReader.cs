using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using XBRLCoreService.EnvironmentRuntime;
using XBRLTaxonomy.Taxonomy;

namespace XBRLCoreService.Scheduler
{
    /// <summary>
    /// Holds the one taxonomy loaded in the process. Only monitoring tasks, which run one at a
    /// time, load or clear it.
    /// </summary>
    public static class TaxonomyReader
    {
        private static readonly Regex LabelLinkbase = new(@"(^|[-_.])lab([-_.]|$)", RegexOptions.IgnoreCase);
        private static ILogger<TaxonomyXBRL> logger = NullLogger<TaxonomyXBRL>.Instance;

        public static TaxonomyXBRL Taxonomy { get; private set; }

        public static void Init(ILogger<TaxonomyXBRL> taxonomyLogger)
        {
            logger = taxonomyLogger;
        }

        /// <summary>
        /// A load is needed for another version or entry point, or when labels are wanted but the
        /// loaded taxonomy was read without them.
        /// </summary>
        public static bool NeedToLoadTaxonomy<T>(LoadingRequest<T> loadingRequest)
            where T : class
        {
            var taxonomy = Taxonomy;
            return taxonomy == null
                || taxonomy.Version != loadingRequest.TaxonomyVersion
                || taxonomy.PathToEntryPoint != loadingRequest.EntryPoint
                || (loadingRequest.NeedToLoadLabels && !taxonomy.NeedToLoadLabels);
        }

        /// <summary>
        /// The previous taxonomy is released first. Label linkbases are skipped when labels are not
        /// needed.
        /// </summary>
        public static void LoadTaxonomy<T>(LoadingRequest<T> loadingRequest)
            where T : class
        {
            Taxonomy = null;
            var needLabels = loadingRequest.NeedToLoadLabels;
            // Version goes first: its setter points the address changer at the version's folder.
            var taxonomy = new TaxonomyXBRL(TaxonomyReaderProvider.TaxonomyReader, needLabels, logger)
            {
                Version = loadingRequest.TaxonomyVersion,
                PathToEntryPoint = loadingRequest.EntryPoint,
                LinkbaseFilter = path => needLabels || !LabelLinkbase.IsMatch(Path.GetFileNameWithoutExtension(path)),
            };
            taxonomy.LoadEP();
            Taxonomy = taxonomy;
        }

        public static void Clear()
        {
            Taxonomy = null;
        }
    }
}
