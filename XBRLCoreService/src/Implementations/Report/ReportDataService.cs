/*
 * Converts a stored JSON report into an XBRL instance document written to a caller-supplied
 * stream. WriteXbrlFromJsonAsync first makes separate token scans for report metadata and for an
 * optional description comment, then writes the header comments, the root element, the namespace
 * declarations and the schemaRef. ProcessFactsAsync then streams the "Datas" array of the same
 * file twice. The first pass writes one context per distinct fact-key hash and collects unit ids,
 * units are written next, and the second pass writes each fact with a reference to its context.
 * Open-dimension placeholders are replaced before hashing in both passes so that the hashes of the
 * two passes agree.
 */
using XBRLCoreService.Helpers;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreDomain;
using XBRLCoreDomain.Period;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreDomain.XbrlSchema;
using XBRLCoreDomain.Configuration;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.IO;
using Newtonsoft.Json;
using System.Xml;
using System.Text;
using XBRLCoreService.UnitsStore;

namespace XBRLCoreService.Implementations.Report;

using Report = XBRLCoreDomain.Report.Report;

/// <summary>
/// Holds no per-report state: caches and counters live in ProcessFactsAsync locals, and the only
/// field resolves stored file paths and reads nested JSON objects.
/// </summary>
public class ReportDataService : IReportDataService
{
    private readonly ReportFileStorage fileStorage;

    public ReportDataService(ReportFileStorage fileStorage)
    {
        this.fileStorage = fileStorage;
    }

    public async Task WriteXbrlFromJsonAsync(string reportId, Stream output)
    {
        // Both paths come from the same reportId and differ only by the stored type: one for the
        // report data and one for its description.
        var jsonFilePath = fileStorage.GetFileNameWithStoredData<XBRLCoreDomain.Report.Report>(reportId);
        var jsonFileDescriptionPath = fileStorage.GetFileNameWithStoredData<ReportDescription>(reportId);

        // Only the metadata properties listed in ReadReportMetadataAsync are taken here; the fact
        // array in the same file is read later by StreamFactsAsync.
        var report = await ReadReportMetadataAsync(jsonFilePath);
        // May be null when the description file is absent or has no UasdComment property.
        var description = await ReadReportDescriptionAsync(jsonFileDescriptionPath);
        
        // Async = true is required because the writer's async methods are called on it; sync calls
        // in the helper methods remain allowed.
        var settings = new XmlWriterSettings
        {
            Async = true,
            Indent = true,
            Encoding = Encoding.UTF8,
            NewLineHandling = NewLineHandling.None
        };

        // XmlWriterSettings.CloseOutput is left at its default, so disposing the writer does not
        // close the caller's output stream.
        await using var writer = XmlWriter.Create(output, settings);

        await writer.WriteStartDocumentAsync();

        if (!string.IsNullOrWhiteSpace(description?.UasdComment))
        {
            await writer.WriteCommentAsync(description.UasdComment);
        }

        // The version comment carries the executing assembly's linker time, and DateTime.Now is
        // local time, so two runs over the same report produce different bytes.
        var time = AssemblyLinker.GetLinkerTime(System.Reflection.Assembly.GetExecutingAssembly());
        var comment = $"XBRL Core version={time}. Creation date={DateTime.Now}";
        await writer.WriteCommentAsync(comment);
        // report.Namespaces must contain "xbrli", and WriteSchemaRefAsync also needs "link" and
        // "xlink"; a missing key throws KeyNotFoundException.
        await writer.WriteStartElementAsync("xbrli", "xbrl", report.Namespaces["xbrli"]);

        // Namespace attributes must be written before any child element of the root, so this call
        // has to precede the schemaRef.
        WriteNamespaces(writer, report);
        await WriteSchemaRefAsync(writer, report);

        await ProcessFactsAsync(jsonFilePath, report, writer, reportId);

        await writer.WriteEndElementAsync();
        await writer.FlushAsync();
    }

    /// <summary>
    /// Matches property names at any depth while reading tokens one by one. A scalar property is
    /// read by advancing one token and casting its value. Object-valued properties are handed to
    /// fileStorage.ReadObject with the reader positioned on the name. Any other property, including
    /// the fact array, is stepped through token by token.
    /// </summary>
    private async Task<Report> ReadReportMetadataAsync(string jsonPath)
    {
        var report = new Report();
        using var reader = new JsonTextReader(new StreamReader(await IOProvider.IO.ReadAsync(jsonPath)));
        
        while (await reader.ReadAsync())
        {
            if (reader.TokenType != JsonToken.PropertyName) continue;
            
            switch ((string)reader.Value!)
            {
                case "EntryPoint":
                    await reader.ReadAsync();
                    report.EntryPoint = (string)reader.Value!;
                    break;
                case "Identifier":
                    await reader.ReadAsync();
                    report.Identifier = (string)reader.Value!;
                    break;
                case "Namespaces":
                    report.Namespaces = fileStorage.ReadObject<Dictionary<string, string>>(reader);
                    break;
                case "OpenDimensions":
                    report.OpenDimensions = fileStorage.ReadObject<Dictionary<string, Dictionary<string, string>>>(reader);
                    break;
                case "CellDataTypeValue":
                    report.CellDataTypeValue = fileStorage.ReadObject<Dictionary<CellDataType, CellDataTypeValue>>(reader);
                    break;
                case "Units":
                    report.Units = fileStorage.ReadObject<Dictionary<string, string>>(reader);
                    break;
            }
        }

        return report;
    }

    /// <summary>
    /// Returns null when the file does not exist or no UasdComment property appears. It stops at
    /// the first match.
    /// </summary>
    private async Task<ReportDescription?> ReadReportDescriptionAsync(string jsonPath)
    {
        if (!await IOProvider.IO.FileExistsAsync(jsonPath)) return null;
        
        using var reader = new JsonTextReader(new StreamReader(await IOProvider.IO.ReadAsync(jsonPath)));
        
        while (await reader.ReadAsync())
        {
            if (reader.TokenType != JsonToken.PropertyName || (string)reader.Value! != "UasdComment") continue;
            
            await reader.ReadAsync();
            return new ReportDescription
            {
                UasdComment = (string)reader.Value!
            };
        }

        return null;
    }
    
    private async Task ProcessFactsAsync(string jsonFilePath, Report report, XmlWriter writer, string reportId)
    {
        // A repeated hash makes Add return false, so each distinct hash gets exactly one context.
        // Two different keys with the same ulong hash would share a context.
        var seenHashes = new HashSet<ulong>();
        var contextCache = new Dictionary<ulong, string>();
        int contextNum = 0;
        // Context ids combine a running number with the report id. For reportId "r1", the first
        // distinct key gets "A0_r1" and the second "A1_r1".
        var reportSuffix = reportId;
        var typedIdMaps = new Dictionary<string, Dictionary<string, string>>();
        var uniqueUnits = new HashSet<string>();

        await foreach (var kv in StreamFactsAsync(jsonFilePath))
        {
            var uniData = kv.Key;
            
            // Rewrites the key's member values in place before hashing; the second pass repeats
            // this so its hashes match contextCache.
            populateRealOpenValues(report, uniData);
            
            var hash = uniData.GetHash();

            if (seenHashes.Add(hash))
            {
                var contextId = $"A{contextNum++}_{reportSuffix}";
                contextCache[hash] = contextId;
                WriteContext(writer, uniData, contextId, report, typedIdMaps); 
                // contextNum has already been incremented, so the flush and generation-0
                // collection happen after every FlushInterval-th new context, not after every
                // fact.
                if (contextNum % GcConstants.FlushInterval == 0) 
                {
                    await writer.FlushAsync();
                    GC.Collect(0);
                    GC.WaitForPendingFinalizers();
                }
            }

            // Runs for every fact, not only for those that open a new context, because the unit
            // belongs to the fact. The set keeps each id once.
            var unitId = ExtractUnit(report, kv);
            if (!string.IsNullOrEmpty(unitId))
            {
               uniqueUnits.Add(unitId); 
            }
        }
        
        await writer.FlushAsync();
        GC.Collect(0);
        GC.WaitForPendingFinalizers();

        // Units are emitted after all contexts and before any fact, from the ids gathered in the
        // first pass.
        WriteUnits(writer, uniqueUnits, report);

        int factCounter = 0;
        // Reopens and rereads the file from the start rather than keeping facts in memory, trading
        // a second read for bounded memory.
        await foreach (var kv in StreamFactsAsync(jsonFilePath))
        {
            var uniData = kv.Key;
            populateRealOpenValues(report, uniData);
            var cellValue = kv.Value;

            var hash = uniData.GetHash();
            // Facts whose hash was not recorded in the first pass are skipped without output.
            if (contextCache.TryGetValue(hash, out var contextId))
            {
                WriteFact(writer, kv, contextId, report);
            }
            
            // Counts every streamed fact, including skipped ones, so flushing follows input
            // volume.
            if (++factCounter % GcConstants.FlushInterval == 0) 
            {
                await writer.FlushAsync();
                GC.Collect(0);
                GC.WaitForPendingFinalizers();
            }
        }
    }


    /// <summary>
    /// The fact's own UnitId wins over the default for its CellDataType; a CellDataType missing
    /// from report.CellDataTypeValue throws KeyNotFoundException. An id found in neither
    /// UnitsLoader.AllUnits nor report.Units yields null, so the fact gets no unitRef and the unit
    /// is never declared.
    /// </summary>
    private string? ExtractUnit(Report report, KeyValuePair<UniData, CellValue> keyValuePair)
    {
        var unitId = keyValuePair.Value.UnitId;
        if (string.IsNullOrEmpty(unitId))
        {
            unitId = report.CellDataTypeValue[keyValuePair.Key.CellDataType].UnitId;
        }

        if(string.IsNullOrEmpty(unitId)) return null;

        XBRLInstance.Unit? unit = null;

        if (!UnitsLoader.AllUnits.TryGetValue(unitId, out unit))
        {
            if (report.Units.TryGetValue(unitId, out var measure))
            {
                unit = new XBRLInstance.Unit(unitId, measure);
            }
        }

        if (unit != null) return unit.Id;
        return null;
    }

    /// <summary>
    /// Same fallback as ExtractUnit: the per-cell-type default is used only when the fact's own
    /// value is null or empty, and that default may itself be empty.
    /// </summary>
    private string? ExtractDecimal(Report report, KeyValuePair<UniData, CellValue> keyValuePair)
    {
        if (string.IsNullOrEmpty(keyValuePair.Value.Decimal))
        {
            return report.CellDataTypeValue[keyValuePair.Key.CellDataType].Decimal;
        }

        return keyValuePair.Value.Decimal;
    }

    private string? ExtractPrecision(Report report, KeyValuePair<UniData, CellValue> keyValuePair)
    {
        if (string.IsNullOrEmpty(keyValuePair.Value.Precision))
        {
            return report.CellDataTypeValue[keyValuePair.Key.CellDataType].Precision;
        }

        return keyValuePair.Value.Precision;
    }

    /// <summary>
    /// report.OpenDimensions maps a dimension string to a map from placeholder value to real value.
    /// Typed members are matched on Value and explicit members on Value.Name. For example, if
    /// OpenDimensions[K]["1"] is "ABC" and a typed member of dimension K holds "1", it becomes
    /// "ABC". Values without a mapping stay unchanged.
    /// </summary>
    private void populateRealOpenValues(Report report, UniData uniData)
    {
        for (int i = 0; i < uniData.TypedMembers.Count; i++)
        {
            var member = uniData.TypedMembers[i];
            var dim = member.Dimension.ToString();
            var old = member.Value;

            if (report.OpenDimensions.ContainsKey(dim) && report.OpenDimensions[dim].ContainsKey(old))
            {
                var real = report.OpenDimensions[dim][old];
                uniData.TypedMembers[i].Value = real;
            }
        }

        for (int i = 0; i < uniData.ExplicitMembers.Count; i++)
        {
            var member = uniData.ExplicitMembers[i];
            var dim = member.Dimension.ToString();
            var old = member.Value.Name;

            if (report.OpenDimensions.ContainsKey(dim) && report.OpenDimensions[dim].ContainsKey(old))
            {
                var real = report.OpenDimensions[dim][old];
                uniData.ExplicitMembers[i].Value.Name = real;
            }
        }
    }

    /// <summary>
    /// Prefixes listed in XbrlConfig.DefaultNamespaceOrder come first, in that order; the rest
    /// follow in dictionary enumeration order. Each becomes an xmlns:prefix attribute on the root.
    /// </summary>
    private void WriteNamespaces(XmlWriter writer, Report report)
    {
        // Сначала по порядку из XbrlConfig.DefaultNamespaceOrder
        foreach (var nsId in XbrlConfig.DefaultNamespaceOrder)
        {
            if (report.Namespaces.TryGetValue(nsId, out var nsUri))
            {
                writer.WriteAttributeString("xmlns", nsId, null, nsUri);
            }
        }
        // Затем все остальные неймспейсы
        foreach (var nsPair in report.Namespaces.Where(n =>
                     !XbrlConfig.DefaultNamespaceOrder.Contains(n.Key)))
        {
            writer.WriteAttributeString("xmlns", nsPair.Key, null, nsPair.Value);
        }
    }

    private async Task WriteSchemaRefAsync(XmlWriter writer, Report report)
    {
        await writer.WriteStartElementAsync("link", "schemaRef", report.Namespaces["link"]);
        await writer.WriteAttributeStringAsync("xlink", "type", report.Namespaces["xlink"], "simple");
        var url = report.EntryPoint.StartsWith("http") ? report.EntryPoint : "http://" + report.EntryPoint;
        await writer.WriteAttributeStringAsync("xlink", "href", report.Namespaces["xlink"], url);
        await writer.WriteEndElementAsync();
    }

    /// <summary>
    /// Declares each collected unit once. Its measure is looked up as in ExtractUnit: from
    /// UnitsLoader.AllUnits first, then from report.Units.
    /// </summary>
    private void WriteUnits(XmlWriter writer, HashSet<string> uniqueUnits, Report report)
    {
        foreach (var unitId in uniqueUnits)
        {
            writer.WriteStartElement("xbrli", "unit", null);
            writer.WriteAttributeString("id", unitId);
            writer.WriteStartElement("xbrli", "measure", null);
            // Ids reach this set only after ExtractUnit found them in AllUnits or report.Units, so
            // the report.Units fallback lookup finds its key.
            writer.WriteString(UnitsLoader.AllUnits.TryGetValue(unitId, out var unit) ? unit.Measure : report.Units[unitId]);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }

    private void WriteContext(
        XmlWriter writer,
        UniData uniData,
        string contextId,
        Report report,
        Dictionary<string,Dictionary<string,string>>? typedIdMaps = null)
    {
        // A prefix with a null namespace makes XmlWriter resolve "xbrli" from the declaration
        // written on the root.
        writer.WriteStartElement("xbrli", "context", null);
        writer.WriteAttributeString("id",contextId);

        writer.WriteStartElement("xbrli","entity",null);
        writer.WriteStartElement("xbrli","identifier",null);
        writer.WriteAttributeString("scheme","http://www.cbr.ru");
        writer.WriteString(report.Identifier);
        writer.WriteEndElement();
        writer.WriteEndElement();
        
        writer.WriteStartElement("xbrli","period",null);
        // Instant periods write a single date; any other period type writes a start and end date,
        // all as yyyy-MM-dd.
        if(uniData.Period.XbrlPeriodType == XbrlPeriodType.instant)
        {
            writer.WriteElementString("xbrli","instant",null,uniData.Period.Instant.ToString("yyyy-MM-dd"));
        }
        else
        {
            writer.WriteElementString("xbrli","startDate",null,uniData.Period.StartDate.ToString("yyyy-MM-dd"));
            writer.WriteElementString("xbrli","endDate",null,uniData.Period.EndDate.ToString("yyyy-MM-dd"));
        }
        writer.WriteEndElement();
        
        // The scenario element is written only when at least one member exists, with explicit
        // members before typed ones.
        if(uniData.ExplicitMembers.Count > 0 || uniData.TypedMembers.Count > 0)
        {
            writer.WriteStartElement("xbrli", "scenario", null);
            
            foreach(var member in uniData.ExplicitMembers)
            {
                WriteExplicitMember(writer,member,report);
            }

            foreach(var member in uniData.TypedMembers)
            {
                WriteTypedMember(writer,member,report,typedIdMaps);
            }

           
            writer.WriteEndElement();
        }
        
        writer.WriteEndElement();
    }

    private void WriteExplicitMember(XmlWriter writer, Member member, Report report)
    {
        // Reverse lookup of the prefix by namespace URI takes the first match when several
        // prefixes share a URI. With no match, FirstOrDefault returns a default pair whose Key is
        // null, which the check turns into an exception.
        var prefix = report.Namespaces.FirstOrDefault(x => x.Value == member.Dimension.Namespace).Key;
        if (string.IsNullOrEmpty(prefix))
            throw new InvalidOperationException($"Не найден префикс для пространства имён '{member.Dimension.Namespace}'");

        var dimAttr = $"{prefix}:{member.Dimension.Name}";
        writer.WriteStartElement("xbrldi","explicitMember","http://xbrl.org/2006/xbrldi");
        writer.WriteAttributeString("dimension",dimAttr);
        writer.WriteString(member.Value.Name);
        writer.WriteEndElement();

    }

    private void WriteTypedMember(XmlWriter writer, TMember member, Report report, Dictionary<string,Dictionary<string,string>>? typedIdMaps = null)
    {
        var dimPrefix = report.Namespaces.FirstOrDefault(x => x.Value == member.Dimension.Namespace).Key;
        
        if (string.IsNullOrEmpty(dimPrefix))
            throw new InvalidOperationException($"Не найден префикс для пространства имён '{member.Dimension.Namespace}'");
        
        var dimRaw = member.Dimension.Name; 
        // Avoids a doubled prefix when the stored dimension name is already qualified: "p:Dim"
        // stays "p:Dim" and "Dim" becomes "p:Dim".
        var dimAttr = dimRaw.StartsWith(dimPrefix + ":")
            ? dimRaw
            : $"{dimPrefix}:{dimRaw}";
        
        writer.WriteStartElement("xbrldi","typedMember","http://xbrl.org/2006/xbrldi");
        writer.WriteAttributeString("dimension",dimAttr);

        // Domain.Name must have the form "prefix:name". Limiting the split to two parts keeps any
        // later colons inside the local name.
        var pn = member.Domain.Name.Split(':', 2); 
        if (pn.Length != 2)
            throw new InvalidOperationException($"Неверное имя домена: {member.Domain.Name}");

        var dPrefix = pn[0];
        var dName   = pn[1];            
        writer.WriteStartElement(dPrefix,dName,member.Domain.Namespace);

        var idValue = member.Value;
        // The raw value is replaced only when a map is supplied and both the domain and the value
        // lookups hit.
        if (typedIdMaps != null 
            && typedIdMaps.TryGetValue(member.Domain.Name, out var valueMap)
            && valueMap.TryGetValue(member.Value, out var stableId))
        {
            idValue = stableId;
        }

        writer.WriteString(idValue);
        writer.WriteEndElement();
        writer.WriteEndElement();
    }

    private void WriteFact(
        XmlWriter writer,
        KeyValuePair<UniData, CellValue> kv,
        string contextId,
        Report report)
    {
        // The split is unlimited, so a concept must contain exactly one colon; "a:b:c" is
        // rejected.
        var parts = kv.Key.Concept.Split(':');
        if (parts.Length != 2)
            throw new InvalidOperationException($"Некорректный формат Concept: {kv.Key.Concept}");
        
        var prefix = parts[0];     
        var name   = parts[1];   
        
        if (!report.Namespaces.TryGetValue(prefix, out var ns))
            throw new InvalidOperationException($"Не найден namespace для префикса {prefix}");
        
        // The fact's element namespace comes from the concept prefix, which must also be declared
        // on the root.
        writer.WriteStartElement(prefix, name, ns);
        writer.WriteAttributeString("contextRef", contextId);

        // Each attribute is written only when its resolved value is non-empty.
        var unitId = ExtractUnit(report, kv);
        var decimals = ExtractDecimal(report, kv);
        var precision = ExtractPrecision(report, kv);

        if (!string.IsNullOrEmpty(unitId)) 
            writer.WriteAttributeString("unitRef", unitId);
        if (!string.IsNullOrEmpty(decimals)) 
            writer.WriteAttributeString("decimals", decimals);
        if (!string.IsNullOrEmpty(precision)) 
            writer.WriteAttributeString("precision", precision);

        writer.WriteString(kv.Value.Value);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Yields facts one at a time from the first "Datas" property, so the whole array is never held
    /// in memory. Non-object array elements are skipped, and pairs whose key deserializes to null
    /// are dropped.
    /// </summary>
    private async IAsyncEnumerable<KeyValuePair<UniData, CellValue>> StreamFactsAsync(string jsonFilePath)
    {
        await using var stream = await IOProvider.IO.ReadAsync(jsonFilePath);
        using var streamReader = new StreamReader(stream);
        using var reader = new JsonTextReader(streamReader);

        // With this off, the reader accepts a single JSON root value only.
        reader.SupportMultipleContent = false;

        var serializer = new JsonSerializer();
        serializer.NullValueHandling = NullValueHandling.Include;

        while (await reader.ReadAsync())
        {
            if (reader.TokenType != JsonToken.PropertyName || (string)reader.Value! != "Datas")
                continue;

            await reader.ReadAsync();
            
            if (reader.TokenType == JsonToken.StartArray)
            {
                while (await reader.ReadAsync())
                {
                    if (reader.TokenType == JsonToken.EndArray) break;
                    if (reader.TokenType != JsonToken.StartObject) 
                    {
                        reader.Skip();
                        continue;
                    }
                    
                    // Deserialize consumes the whole object, leaving the reader on its EndObject,
                    // so the next ReadAsync moves to the following element.
                    var pair = serializer.Deserialize<KeyValuePair<UniData, CellValue>>(reader);
                    
                    if(pair.Key == null) continue;
                    yield return new KeyValuePair<UniData, CellValue>(pair.Key!, pair.Value!);
                }
            }
           
            // Stops after the first "Datas" property whether or not its value was an array.
            break;
        }
    }
    
}
