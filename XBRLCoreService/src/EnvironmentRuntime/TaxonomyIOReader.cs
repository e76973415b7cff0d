/*
 * Gives taxonomy code file access rooted at the application's "taxonomies" folder. Each reader
 * lazily creates one TaxonomyAddress changer. TaxonomyReaderProvider lazily creates a single
 * reader and returns that same instance on every later call.
 */
using System;
using System.IO;

using XBRLCoreService.Helpers;

using XBRLTaxonomy.Environment;

namespace XBRLCoreService.EnvironmentRuntime;

public class TaxonomyIOReader : ITaxonomyReader
{
    AddressChanger? addressChanger;

    /// <summary>
    /// Reads and sets the process-wide working directory, so setting it changes how every relative
    /// path in the process resolves.
    /// </summary>
    public string CurrentDirectory
    {
        get => Environment.CurrentDirectory;
        set => Environment.CurrentDirectory = value;
    }

    public AddressChanger AddressChanger
    {
        get
        {
            addressChanger ??= new TaxonomyAddress();

            return addressChanger;
        }
    }

    public string GetEntryPointPath(string taxonomyVersion, string entryPoint)
    {
        if (entryPoint.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
        {
            entryPoint = entryPoint[7..];
        }

        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taxonomies", taxonomyVersion, entryPoint);
    }

    public string GetFullPath(string path)
    {
        return Path.GetFullPath(path);
    }

    public Stream Read(string path)
    {
        return File.OpenRead(path);
    }

    /// <summary>
    /// Resolves to an absolute path first, so a bare file name yields the current directory rather
    /// than an empty string.
    /// </summary>
    public string? GetDirectoryName(string path)
    {
        return Path.GetDirectoryName(Path.GetFullPath(path));
    }

    public string Combine(params string[] paths)
    {
        return Path.Combine(paths);
    }

    /// <summary>
    /// Joins the given segments first and then places the result under the "taxonomies" folder
    /// without a version level.
    /// </summary>
    public string GetPath(params string[] paths) =>
        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taxonomies", Path.Combine(paths));
}

public static class TaxonomyReaderProvider
{
    private static ITaxonomyReader? taxonomyIOReader;

    public static ITaxonomyReader TaxonomyReader
    {
        get
        {
            taxonomyIOReader ??= new TaxonomyIOReader();

            return taxonomyIOReader;
        }
    }
}
