/*
 * Holds the inputs for one taxonomy loading job: the version, a label flag, an optional delegate
 * that may return a result without loading, and the delegate that produces the result after
 * loading. EntryPoint is resolved into a path when it is assigned, so every reader of EntryPoint
 * sees the resolved path.
 */
using System;
using System.Threading.Tasks;
using XBRLCoreService.EnvironmentRuntime;

namespace XBRLCoreService.Scheduler
{
    public class LoadingRequest<T>
        where T : class
    {
        private string entryPoint;

        public LoadingRequest(string taxonomyVersion, 
            string entryPoint, 
            Func<Task<T>> tryGetResult, 
            Func<Task<T>> actionAfterLoading, 
            bool needToLoadLabels) 
            : this(taxonomyVersion, entryPoint, actionAfterLoading, needToLoadLabels)
        {
            TryGetResult = tryGetResult;
        }

        public LoadingRequest(string taxonomyVersion, 
            string entryPoint, 
            Func<Task<T>> actionAfterLoading, 
            bool needToLoadLabels)
        {
            ActionAfterLoadingAsync = actionAfterLoading;
            NeedToLoadLabels = needToLoadLabels;
            // TaxonomyVersion must be assigned before EntryPoint because the EntryPoint setter
            // reads it to resolve the path. Swapping these two lines would resolve the entry point
            // against a null version.
            TaxonomyVersion = taxonomyVersion;
            EntryPoint = entryPoint;
        }


        public bool NeedToLoadLabels { get; private set; }
        public string TaxonomyVersion { get; private set; }

        public string EntryPoint 
        { 
            get 
            { 
                return entryPoint; 
            } 
            private set 
            { 
                entryPoint = TaxonomyReaderProvider.TaxonomyReader.GetEntryPointPath(TaxonomyVersion, value);
            } 
        }
        public Func<Task<T>> TryGetResult { get; private set; }
        public Func<Task<T>> ActionAfterLoadingAsync { get; private set; }
    }
}
