/*
 * Reuses the disk operations of FileInputOutput but roots them in a fixed folder, optionally
 * narrowed by the BASE_DIRECTORY environment variable.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Helpers;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.IO
{
    public class GlusterInputOutput : FileInputOutput
    {
        private const string DefaultBaseDirectory = "/tmp/gluster-xbrlcore";
        private readonly string baseDirectory;

        public GlusterInputOutput() 
        {
            baseDirectory = ResolveBaseDirectory();
            // CurrentDirectory is overridden below as a plain auto-property, so this only stores
            // the path and leaves the process working directory unchanged.
            CurrentDirectory = baseDirectory;
        }

        public override string BaseDirectory => baseDirectory;
        public override string CurrentDirectory { get; set; }

        private static string ResolveBaseDirectory()
        {
            var pathFromEnvironment = Environment.GetEnvironmentVariable("BASE_DIRECTORY");
            if (string.IsNullOrWhiteSpace(pathFromEnvironment))
            {
                return DefaultBaseDirectory;
            }

            // Leading slashes are removed because Path.Combine drops the first part when the
            // second is rooted: " /team/x/ " becomes "team/x", giving
            // "/tmp/gluster-xbrlcore/team/x".
            pathFromEnvironment = pathFromEnvironment.Trim().Trim('/', '\\');
            return Path.Combine(DefaultBaseDirectory, pathFromEnvironment);
        }
    }
}
