/*
 * Evaluates XPath expressions for a taxonomy against its parameter values. Parameters are parsed
 * from the taxonomy's params-rend.xml file, which is extracted from the taxonomy zip when it is
 * absent. They are cached in storage by taxonomy id, overridden by caller-supplied values, and
 * turned into expression variables by a ParameterProvider. EvaluateAsync evaluates XPath strings
 * sent by the caller, while EvaluateExpressionsAsync looks expressions up by id in a stored
 * dictionary and memoizes results per id. The fields paramsRend, expressionVariables and
 * storedExpressions are instance state that every request overwrites, so initialisation must
 * finish before any evaluation reads them.
 */
using System.Xml.Linq;
using System.Runtime.CompilerServices;
using XBRLCoreException.Exceptions;
using XBRLCoreService.DTO;
using XBRLCoreService.Helpers;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Providers;
using XBRLCoreService.Utilities;
using XPath2Expression;
using XBRLCoreDomain;
using System.Net;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.IO;
using static XBRLCoreService.EnvironmentRuntime.TaxonomyReaderProvider;
using System.IO.Compression;

namespace XBRLCoreService.Implementations.XRBL;

public class ParameterService : IParameterService
{
    /// <summary>
    /// Holds two kinds of entry: parameter lists keyed by taxonomy id, and id-to-XPath dictionaries
    /// keyed by taxonomy id plus entry point.
    /// </summary>
    private readonly IStorage storage;

    private readonly ParameterProvider parameterProvider = new ParameterProvider();

    /// <summary>
    /// Parsed params-rend.xml of the taxonomy most recently initialised; replaced on every
    /// InitParameterProviderAsync call.
    /// </summary>
    private XDocument paramsRend;

    /// <summary>
    /// Variables built from the current parameter set; every expression evaluation reads them until
    /// the next initialisation replaces them.
    /// </summary>
    private List<IExpressionVariable> expressionVariables;

    /// <summary>
    /// Memo of expression id to computed value, so an id repeated within one request is evaluated
    /// once.
    /// </summary>
    private readonly Dictionary<string, string> xpathValues = new Dictionary<string, string>();

    private Dictionary<string, string> storedExpressions;

    public ParameterService(IServiceProvider serviceProvider)
    {
        storage = serviceProvider.GetService<IStorage, EntityFileStorage>();
    }

    /// <summary>
    /// Рассчитывает Xpath-выражения
    /// </summary>
    public async Task<Dictionary<string, string>> EvaluateAsync(XPathEvaluateDto xPathEvaluateDTO)
    {
        // If the parameters were not cached, loading them has already initialised the provider,
        // but the next line initialises it again regardless.
        var savedParameters = (await GetParametersAsync(xPathEvaluateDTO.TaxonomyId)).ToList();

        await InitParameterProviderAsync(xPathEvaluateDTO.TaxonomyId);

        // ToDictionary throws on a repeated parameter key in the request.
        var sendedParameters = xPathEvaluateDTO.Parameters
                                               .ToDictionary(p => p.Key, p => p.Value);

        // синхронизируем параметры из базы данных с присланными
        foreach (var p in savedParameters)
        {
            // Only names already known for the taxonomy are overridden; sent names with no saved
            // parameter are ignored.
            if (sendedParameters.TryGetValue(p.Name, out var v))
                p.Value = v;
        }

        expressionVariables = await Task.Run(() => parameterProvider.EvaluateParameters(savedParameters).ToList());

        var result = new Dictionary<string, string>(xPathEvaluateDTO.Xpath.Count);

        foreach (var expresion in xPathEvaluateDTO.Xpath)
        {
            // A repeated XPath string maps to the same key, so the result holds one entry per
            // distinct expression.
            result[expresion] = parameterProvider.EvaluateExpression(expresion, expressionVariables);
        }

        return result;
    }

    /// <summary> 
    /// Рассчитывает Xpath-выражения по segment
    /// </summary>
    public async Task<IEnumerable<KeyValuePair<string, string>>> EvaluateExpressionsAsync(EvaluationalInformation evaluationalInformation)
    {
        // Cleared first so values computed under a previous request's parameters are not returned
        // for this one.
        xpathValues.Clear();

        await InitParametersAsync(evaluationalInformation);

        // можем спокойно использовать EvaluateExpression, потому что нам нужны параметры и сами выражения в хранилище

        return await ProcessExpressionsAsync(evaluationalInformation).ToListAsync();
    }

    public async Task<IEnumerable<Parameter>> GetParametersAsync(string taxonomyId)
    {
        EnsureTaxonomyIdInsideTaxonomies(taxonomyId);
        // параметры для таксономии храним в кэше, т.к. они не особо часто будут изменяться
        var parameters = await storage.GetObjectAsync<IEnumerable<Parameter>>(taxonomyId);

        // Null means nothing is cached yet. An empty list is stored and returned as is, so it is
        // not reloaded later.
        if (parameters is null)
        {
            parameters = await LoadParametersAsync(taxonomyId).ToListAsync();

            await storage.SaveObjectAsync(parameters, taxonomyId);
        }

        return parameters;
    }

    private static void EnsureTaxonomyIdInsideTaxonomies(string taxonomyId)
    {
        // Example: with taxonomyId "../x" the resolved directory lies outside base/taxonomies, so
        // the StartsWith check fails and BadRequest is thrown. A null or empty id resolves to the
        // root itself, which lacks the trailing separator and is rejected too.
        var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taxonomies"))
                       .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var dir = Path.GetFullPath(Path.Combine(root, taxonomyId ?? string.Empty));

        if (!dir.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            throw new ParameterExeption(HttpStatusCode.BadRequest,
                $"Недопустимый идентификатор таксономии {taxonomyId}");
    }

    private async Task InitParameterProviderAsync(string taxonomyId)
    {
        EnsureTaxonomyIdInsideTaxonomies(taxonomyId);
        // загружаем файл с параметрами таксономии
        var paramFilePath = TaxonomyReader.GetPath(taxonomyId, "www.cbr.ru", "xbrl", "ext", "params-rend.xml");

        // Extraction happens only when the params file is missing on disk.
        await LoadTaxonomyFromStorageIfNeedAsync(paramFilePath, taxonomyId);

        // Opened for asynchronous reading with FileShare.Read, so other readers of the same file
        // are not blocked.
        using (var stream = new FileStream(paramFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
        {
            paramsRend = await XDocument.LoadAsync(stream, LoadOptions.None, CancellationToken.None);
        }

        // преепиписываем на протяжении всего жизненного цикла сервиса
        parameterProvider.InitNamespaceManager(paramsRend.Root);
    }

    private async Task LoadTaxonomyFromStorageIfNeedAsync(string paramFile, string taxonomyId)
    {
        if (File.Exists(paramFile))
            return;

        // The zip is read through IOProvider, but it is extracted into a directory built from the
        // application base directory.
        var zipPath = IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "taxonomies", taxonomyId, $"{taxonomyId}.zip");

        using (var mainZipStream = await IOProvider.IO.ReadAsync(zipPath))
        using (var zip = new TaxonomyZipFile(mainZipStream))
        {
            var taxonomyDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taxonomies", taxonomyId);

            zip.ExtractTaxonomyIfNeed(taxonomyDir);
        }
    }

    private async Task InitParametersAsync(EvaluationalInformation evaluationalInformation)
    {
        EnsureTaxonomyIdInsideTaxonomies(evaluationalInformation.TaxonomyId);
        // The key is the taxonomy id together with the entry point passed through ShieldingSlash.
        var expressions = await storage.GetObjectAsync<Dictionary<string, string>>(
            evaluationalInformation.TaxonomyId,
            evaluationalInformation.EntryPoint.ShieldingSlash());

        // A missing dictionary means the taxonomy has not been read yet, so the request fails with
        // NotFound.
        storedExpressions = expressions ?? throw new ParameterExeption(HttpStatusCode.NotFound,
                $"Не существует хранилища выражений для таксономии версии {evaluationalInformation.TaxonomyId}. " +
                $"Не была прочитана таксономия.");

        // получаем сохранённые параметры по таксономии
        var savedParameters = (await GetParametersAsync(evaluationalInformation.TaxonomyId))
            .ToDictionary(p => p.Name);

        // синхронизируем параметры из базы данных с присланными
        foreach (var p in evaluationalInformation.ReportsParameter)
        {
            // Changes the Value of the parameter objects returned by GetParametersAsync.
            if (savedParameters.TryGetValue(p.Key, out var v))
                v.Value = p.Value;
        }

        // инициализируем провайдер
        await InitParameterProviderAsync(evaluationalInformation.TaxonomyId);

        // переводим полученные параметры в IExpressionVariable для расчетов
        expressionVariables = parameterProvider.EvaluateParameters(savedParameters.Values.ToList()).ToList();
    }

    /// <summary>
    /// Обрабатывает по одному выражению из хранилища.
    /// </summary>
    private async IAsyncEnumerable<KeyValuePair<string, string>> ProcessExpressionsAsync(EvaluationalInformation evaluationalInformation)
    {
        foreach (var expression in evaluationalInformation.Expressions)
        {
            // An unknown id throws NotFound. Because the caller collects results with ToListAsync,
            // the whole request fails and returns no partial result.
            if (!storedExpressions.TryGetValue(expression, out var xpath))
                throw new ParameterExeption(HttpStatusCode.NotFound, $"В справочнике отсутствует выражение с id={expression}");

            if (!xpathValues.TryGetValue(expression, out var value))
            {
                // Each cache miss is evaluated on the thread pool against the variables built in
                // InitParametersAsync.
                value = await Task.Run(() => parameterProvider.EvaluateExpression(xpath, expressionVariables));

                // кешируем значения выражения
                xpathValues[expression] = value;
            }

            yield return new KeyValuePair<string, string>(expression, value);
        }
    }

    private async IAsyncEnumerable<Parameter> LoadParametersAsync(string taxonomyId)
    {
        // Loads paramsRend and the namespace manager. Only the first root child whose local name
        // is "link" is read, and each of its child elements becomes a parameter.
        await InitParameterProviderAsync(taxonomyId);

        // делаем явным, что нам нужен только link
        if (paramsRend.Root.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("link")) is not null)
        {
            // выбираем все параметры
            foreach (var arc in paramsRend.Root.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("link")).Elements())
            {
                // The name attribute is resolved to a qualified name using the namespace manager
                // set up from the params file root.
                var xmlEName = parameterProvider.GetXmlQualifiedName(arc.Attribute("name").Value);

                // The name, select and as attributes must be present. isRequired is true whenever
                // a required attribute exists, whatever its value.
                var param = new Parameter(
                    name: xmlEName.Name,
                    xpathExpression: arc.Attribute("select").Value,
                    isRequired: arc.Attribute("required") != null, // этот атрибут может быть пустым
                    xmlEName: xmlEName,
                    asType: arc.Attribute("as").Value);

                yield return param;
            }
        }
    }
}
