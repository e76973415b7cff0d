namespace XBRLTaxonomy.Environment;

/// <summary>
/// Доступ к файлам таксономии: пути, текущий каталог и чтение
/// </summary>
public interface ITaxonomyReader
{
    string CurrentDirectory { get; set; }

    AddressChanger AddressChanger { get; }

    string GetEntryPointPath(string taxonomyVersion, string entryPoint);

    string GetFullPath(string path);

    Stream Read(string path);

    string GetDirectoryName(string path);

    string Combine(params string[] paths);

    string GetPath(params string[] paths);
}
