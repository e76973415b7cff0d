using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

using XBRLCoreDomain;

using XBRLCoreException.Exceptions;

namespace XBRLCoreService.Helpers;

/// <summary>
/// Представляет таксономию в zip-обертке.
/// </summary>
internal sealed class TaxonomyZipFile : IDisposable
{
    #region Fields declaration
    /// <summary>
    /// Представляет таксономию.
    /// </summary>
    private readonly ZipArchive zipTaxonomy;
    #endregion

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="TaxonomyZipFile"/>.
    /// </summary>
    /// <param name="taxonomy">Таксономия.</param>
    public TaxonomyZipFile(Stream taxonomy)
    {
        // The archive is opened with leaveOpen true, so disposing this object leaves the caller's
        // stream open; the caller still owns it.
        zipTaxonomy = new(taxonomy, ZipArchiveMode.Read, true);
    }

    /// <summary>
    /// Читает элементы описания файла XML, возвращая объект таксономии с соответствующими свойствами.
    /// </summary>
    /// <returns>Объект таксономии.</returns>
    public TaxonomyDescription ReadDescription()
    {
        // Подготовка к чтению XML
        using Stream descriptionStream = FindDescriptionZipEntry()?.Open() ?? throw new InvalidOperationException("Не удалось найти ZIP-архив с описанием.");
        using StreamReader descriptionStreamReader = new(descriptionStream);

        string descriptionText = descriptionStreamReader.ReadToEnd();
        XDocument xml;
        try
        {
            xml = XDocument.Parse(descriptionText);
        }
        // Могут быть лишние символы перед началом XML документа 
        // В таком случае парсер выбрасывает исключение
        catch (XmlException)
        {
            // Drops exactly one leading character and parses again; if more than one stray
            // character precedes the XML, this second parse throws XmlException to the caller.
            xml = XDocument.Parse(descriptionText[1..^0]);
        }

        // чтение файла XML
        return new()
        {
            DateBegin = ParseDate(xml, "DateBegin"),
            DateEnd = ParseDate(xml, "DateEnd"),
            Version = ParseVersion(xml, "Version"),
            Comments = GetElementValue(xml, "Comments")
        };
    }

    /// <summary>
    /// Разбор элемента даты. 
    /// Дата имеет тип <see cref="DateTime"/>
    /// </summary>
    /// <param name="xml">Файл XBRL-таксономии.</param>
    /// <param name="elementName">Имя элемента типа <see cref="DateTime"/></param>
    /// <returns>Дата выполнения XBRL-таксономии.</returns>
    private DateTime ParseDate(XDocument xml, string elementName)
    {
        // Root is assumed present; a missing element or a text DateTime.TryParse rejects under the
        // current culture both end in FormatException.
        XElement? element = xml.Root!.Element(elementName);
        return element == null || !DateTime.TryParse(element.Value, out DateTime result)
            ? throw new FormatException($"Неверный формат даты для элемента {elementName}.")
            : result;
    }

    /// <summary>
    /// Разбор элемента номера версии таксономии.
    /// Номер версии имеет тип <see cref="Version"/>.
    /// </summary>
    /// <param name="xml">Файл XBRL-таксономии.</param>
    /// <param name="elementName">Имя элемента типа <see cref="Version"/>.</param>
    /// <returns>Номер версии таксономии.</returns>
    private Version ParseVersion(XDocument xml, string elementName)
    {
        string text = GetElementValue(xml, elementName);
        // Version.Parse needs at least two components, so a bare "3" becomes "3.0"; a non-numeric
        // text still throws.
        if (!text.Contains('.', StringComparison.CurrentCulture))
        {
            text += ".0";
        }

        return Version.Parse(text);
    }

    /// <summary>
    /// Возвращает произвольный элемент файла XBRL-таксономии.
    /// </summary>
    /// <param name="xml">Файл XBRL-таксономии.</param>
    /// <param name="elementName">Имя элемента.</param>
    /// <returns>Возвращает произвольный элемент XBRL-таксономии.</returns>
    private string GetElementValue(XDocument xml, string elementName)
    {
        XElement? element = xml.Root!.Element(elementName);
        return (element ?? throw new InvalidOperationException($"Элемент {elementName} отсутствует в XML.")).Value;
    }

    /// <summary>
    /// Поиск описания таксономии в папке META-INF.
    /// </summary>
    /// <returns>Элемент архива с описанием таксономии.</returns>
    private ZipArchiveEntry? FindDescriptionZipEntry()
    {
        ZipArchiveEntry? entryDescription = null;
        string fileName = string.Empty;

        string dirName = "META-INF/";
        ZipArchiveEntry? metaInf = zipTaxonomy.Entries.FirstOrDefault(z => string.Equals(z.FullName, dirName));

        // Если мета-информация расположена как надо
        if (metaInf != null)
        {
            fileName = "META-INF/description.xml";
            entryDescription = zipTaxonomy.Entries.FirstOrDefault(z => string.Equals(z.FullName, fileName));

            if (entryDescription != null)
            {
                return entryDescription;
            }
        }

        // Fallback for archives whose META-INF sits one folder deep, e.g. "tax/META-INF/": looks
        // for "tax/META-INF/description.xml", then "tax/description.xml".
        List<ZipArchiveEntry> theSecondeLevelEntries = FindSecondLevelDirectory(dirName);

        foreach (var item in theSecondeLevelEntries)
        {
            fileName = item.FullName + "description.xml";
            entryDescription = zipTaxonomy.Entries.FirstOrDefault(z => string.Equals(z.FullName, fileName));
            if (entryDescription != null)
            {
                return entryDescription;
            }

            // Cuts the trailing "META-INF/" from the entry name, leaving the parent folder with
            // its slash, e.g. "tax/".
            string folderName = item.FullName[0..^dirName.Length];
            fileName = folderName + "description.xml";
            entryDescription = zipTaxonomy.Entries.FirstOrDefault(z => string.Equals(z.FullName, fileName));

            if (entryDescription != null)
            {
                return entryDescription;
            }
        }

        // были проверены все вложенные папки и не был найден файл описания
        if (metaInf == null && theSecondeLevelEntries.Count == 0)
        {
            // Reached only when neither a top-level nor a second-level META-INF directory entry
            // exists.
            throw new TaxonomyException(HttpStatusCode.NotFound, "Отсутствует каталог META-INF во вложенной папке архива");
        }

        // если папка META-INF одна и она находиться 1 уровень от каталога с таксономией
        entryDescription = zipTaxonomy.Entries.FirstOrDefault(z => string.Equals(z.Name, "description.xml"));
        if (entryDescription == null)
        {
            throw new TaxonomyException(HttpStatusCode.NotFound, "Отсутствует файл description.xml в каталоге META-INF");
        }

        return entryDescription;
    }

    /// <summary>
    /// Поиск папки с именем 'directoryName', которая находиться на втором уровне относительно каталога таксономии
    /// </summary>
    /// <param name="directoryName">Имя папки.</param>
    /// <returns>Возвращает коллекцию папок.</returns>
    private List<ZipArchiveEntry> FindSecondLevelDirectory(string directoryName)
    {
        List<ZipArchiveEntry> result = new();

        var inner = zipTaxonomy.Entries
            .Where(z => z.FullName.EndsWith(directoryName));

        foreach (var item in inner)
        {
            // An entry qualifies only when the directory name begins right after the first slash
            // and ends the name, so "a/META-INF/" matches while "META-INF/" and "a/b/META-INF/" do
            // not.
            var firstSlashIndex = item.FullName.IndexOf('/');
            var metaInfIndex = item.FullName.IndexOf(directoryName);

            if (object.Equals(metaInfIndex, firstSlashIndex + 1) &&
                object.Equals(item.FullName.Length, metaInfIndex + directoryName.Length))
            {
                result.Add(item);
            }
        }

        return result;
    }

    /// <summary>
    /// Распаковка таксономии, если это требуется.
    /// </summary>
    /// <param name="taxonomyPath">Каталог проекта, куда распакуется таксономия.</param>
    internal void ExtractTaxonomyIfNeed(string taxonomyPath)
    {
        if (!Directory.Exists(taxonomyPath))
        {
            Directory.CreateDirectory(taxonomyPath);
        }

        // Extraction runs only into a folder with no files directly in it; a folder already
        // holding top-level files is treated as extracted and left alone.
        if (!Directory.GetFiles(taxonomyPath).Any())
        {
            try
            {
                ExtractArchive(taxonomyPath);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Распаковывает архив таксономии в указанный каталог.
    /// </summary>
    /// <param name="extractDirectory">Каталог, куда распаковывается таксономия.</param>
    /// <exception cref="TaxonomyException">Архив таксономии имеет неправильную структуру.</exception>
    private void ExtractArchive(string extractDirectory)
    {
        string directoryName = "META-INF/";

        List<ZipArchiveEntry> result = FindSecondLevelDirectory(directoryName);

        // Exactly one second-level META-INF is required to fix the taxonomy root; zero or several
        // make the structure ambiguous and are rejected.
        if (result.Count == 1)
        {
            // E.g. "tax/META-INF/" gives the root "tax/", which is stripped from every entry so
            // that the folder's contents land directly in the target directory.
            string taxonomyRoot = result[0].FullName.Replace(directoryName, string.Empty);

            var entries = zipTaxonomy.Entries.ToList();
            for (int i = 0; i < entries.Count; i++)
            {
                // из пути удаляется томная папка таксономии
                if (entries[i].FullName.Length.Equals(taxonomyRoot.Length) && string.Equals(entries[i].FullName, taxonomyRoot))
                {
                    continue;
                }

                // Entries outside the taxonomy root folder are skipped and never extracted.
                if (entries[i].FullName.StartsWith(taxonomyRoot))
                {
                    Regex regex = new(Regex.Escape(taxonomyRoot));
                    // Only the first occurrence is removed, the prefix, so a later repeat of the
                    // folder name inside the path stays intact.
                    string relativePath = regex.Replace(entries[i].FullName, string.Empty, 1);

                    string destinationPath = GetDestinationPath(extractDirectory, relativePath);

                    // Zip directory entries have an empty Name; they become folders rather than
                    // files.
                    if (string.IsNullOrEmpty(entries[i].Name))
                    {
                        Directory.CreateDirectory(destinationPath);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
                        using FileStream wrightStream = new(destinationPath, FileMode.Create);
                        // The parent directory is created above, so the archive need not list
                        // directory entries before their files.
                        entries[i].Open().CopyTo(wrightStream);
                    }
                }
            }
        }
        else
        {
            throw new TaxonomyException(HttpStatusCode.UnsupportedMediaType, "Архив таксономии неправильной структуры.");
        }
    }

    /// <summary>
    /// Возвращает полный путь элемента архива внутри каталога распаковки.
    /// </summary>
    /// <param name="extractDirectory">Каталог, куда распаковывается таксономия.</param>
    /// <param name="relativePath">Относительный путь элемента архива.</param>
    /// <returns>Полный путь элемента.</returns>
    /// <exception cref="TaxonomyException">Путь элемента выходит за пределы каталога распаковки.</exception>
    private static string GetDestinationPath(string extractDirectory, string relativePath)
    {
        string basePath = Path.GetFullPath(extractDirectory);
        // GetFullPath resolves ".." segments, so the prefix check below sees the real target
        // location.
        string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
        // The trailing separator keeps "C:\base2\x" from passing as inside "C:\base".
        string basePathWithSeparator = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;

        if (!fullPath.StartsWith(basePathWithSeparator, StringComparison.Ordinal) && !string.Equals(fullPath, basePath, StringComparison.Ordinal))
        {
            throw new TaxonomyException(HttpStatusCode.UnsupportedMediaType, "Архив таксономии содержит недопустимый путь к файлу.");
        }

        return fullPath;
    }

    /// <summary>
    /// Выполняет приложение-определяемые задачи, связанные с освобождением, высвобождением или сбросом неуправляемых ресурсов.
    /// </summary>
    public void Dispose()
    {
        zipTaxonomy.Dispose();
        // No finalizer is declared, so SuppressFinalize has no effect on this sealed type.
        GC.SuppressFinalize(this);
    }
}
