/*
 * Converts between an XBRL instance and the report domain model in both directions. GetXbrlReport
 * builds an instance from a report's Data map, with one context per distinct key, and resolves
 * units, decimals and precision, falling back to the report's cell data type settings. The two
 * TransformInstanceToReport methods go the other way. They copy custom units and namespaces, can
 * keep only facts that match a table template, and replace dimension member values with open-value
 * ids. The first fills report.Data in memory; the second streams the facts as JSON to the report's
 * storage file. The tables field is shared state: it is loaded only when checkBelonging is set,
 * and BelongsToTable reads it.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Xml;
using Microsoft.Extensions.ObjectPool;
using Newtonsoft.Json;
using XBRLCoreDomain.Report;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Template;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Implementations.Caching;
using CellItem = XBRLCoreDomain.Table.CellItem;
using XBRLCoreService.Implementations.IO;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Mappers;
using XBRLCoreService.Utilities;
using XBRLInstance;

namespace XBRLCoreService.Implementations.Report
{
    public partial class TransformService : ITransformService
    {
        private readonly IStructureTableService structureTableService;
        private readonly IUnidataTemplatePreparator unidataTemplatePreparator;
        private readonly ReportFileStorage fileStorage;
        /// <summary>
        /// Structure tables for the report's entry point, period and parameters. They are replaced
        /// on each transform call that has checkBelonging set, and BelongsToTable reads them, so
        /// they must be loaded before any membership check.
        /// </summary>
        private IEnumerable<TreeBasedTable> tables;
        /// <summary>
        /// Pool of reusable keys for the streaming serializer. The pool does not reset returned
        /// objects, so the caller clears member lists before each reuse.
        /// </summary>
        private readonly ObjectPool<UniData> uniDataPool;

        public TransformService(IStructureTableService structureTableService, IUnidataTemplatePreparator unidataTemplatePreparator,
            ReportFileStorage fileStorage, DefaultObjectPoolProvider poolProvider)
        {
            this.unidataTemplatePreparator = unidataTemplatePreparator;
            this.structureTableService = structureTableService;
            this.fileStorage = fileStorage;

            // The pool comes from the default provider with its default policy: a new UniData is
            // built when the pool is empty, and returned objects are kept as they are.
            uniDataPool = poolProvider.Create<UniData>();
        }

        public Instance GetXbrlReport(XBRLCoreDomain.Report.Report report)
        {
            // The schema reference comes from the report's entry point, so the output instance
            // points at the same taxonomy entry the report was built against.
            Instance instance = new Instance
            {
                SchemaReference = new SchemaReference(report.EntryPoint)
            };
            foreach (KeyValuePair<string, string> pair in report.Namespaces)
            {
                instance.Namespaces.AddNamespace(pair.Key, pair.Value);
            }
            
            // Facts are added after the namespaces are registered, because AddFacts resolves each
            // concept's prefix through instance.Namespaces.
            AddFacts(instance, report);
            return instance;
        }

        public async Task<IEnumerable<string>> TransformInstanceToReportAsyncTemporary(Instance instance, XBRLCoreDomain.Report.Report report, bool checkBelonging = false)
        {
            StringBuilder uploadingErrors = new StringBuilder();
            HashSet<OpenValue> openValues = new HashSet<OpenValue>();
            // Unlike the streaming variant, this method replaces report.Data and keeps every fact
            // in memory.
            report.Data = new Dictionary<UniData, CellItem.CellValue>();
            report.OpenDimensions = new Dictionary<string, Dictionary<string, string>>();
            report.EntryPoint = instance.SchemaReference.Href;

            if (checkBelonging)
            {
                // Each table gets UpdateHasKey with a null second argument before any fact is
                // checked against the table's UniDataTemplates.
                tables = await structureTableService.StructureTablesAsync(report.EntryPoint, report.ContextPeriod, report.Parameters);
                foreach (var table in tables)
                {
                    unidataTemplatePreparator.UpdateHasKey(table, null);
                }
            }

            // The set is seeded with globally known unit ids, so Add returns false for those ids
            // and for any id repeated in the instance. Only new custom units reach report.Units.
            // For example, if the store knows "RUB" and the instance declares "RUB" and "u1", only
            // "u1" is added.
            var existingUnitIds = new HashSet<string>(UnitsStore.UnitsLoader.AllUnits.Keys);
            foreach (var unit in instance.Units.Where(unit => existingUnitIds.Add(unit.Id)))
            {
                report.Units.Add(unit.Id, unit.Measure);
            }

            int boundedNum = 0;
            foreach (var fact in instance.Facts)
            {
                Context context = instance.ContextsById[fact.ContextRef];
                UniData uniData = new UniData()
                {
                    Concept = fact.Metric.Name, Period = PeriodMapping(fact, context)
                };

                // The membership check runs before ProcessScenario, so it sees the instance's own
                // member values and not open-value ids.
                if (checkBelonging && !BelongsToTable(uniData, context))
                {
                    continue;
                }

                if (context.Scenario != null)
                {
                    ProcessScenario(openValues, context, uniData);
                }

                // Counts only the facts that were kept. With checkBelonging, the difference from
                // the total fact count is the number of facts that matched no table.
                boundedNum++;
                // Facts that map to an equal key overwrite each other here, and the last one wins.
                report.Data[uniData] = new CellItem.CellValue(
                    fact.Value,
                    fact.UnitRef,
                    fact.Decimals,
                    fact.Precision);
            }

            if (checkBelonging && boundedNum != instance.Facts.Count)
            {
                uploadingErrors.AppendLine($"Загружено только {boundedNum} из {instance.Facts.Count} фактов для отчета с id={report.Id}");
            }

            foreach (var openValue in openValues)
            {
                // Collected open values are written into OpenDimensions only after all facts are
                // mapped, so a value shared by many facts is stored once.
                report.OpenDimensions.Put(openValue);
            }

            foreach (string prefix in instance.Namespaces)
            {
                // The empty default prefix and the reserved "xmlns" and "xml" prefixes, which the
                // namespace manager always lists, are skipped. TryAdd leaves any mapping the
                // report already holds unchanged.
                if (!string.IsNullOrEmpty(prefix) && prefix != "xmlns" && prefix != "xml")
                {
                    report.Namespaces.TryAdd(prefix, instance.Namespaces.LookupNamespace(prefix));
                }
            }
            
            // Error lines are split back into separate messages. An empty builder gives an empty
            // sequence.
            return uploadingErrors.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }
        
        public async Task<IEnumerable<string>> TransformInstanceToReportAsync(Instance instance, XBRLCoreDomain.Report.Report report, bool checkBelonging = false)
        {
            StringBuilder uploadingErrors = new StringBuilder();
            HashSet<OpenValue> openValues = new HashSet<OpenValue>();
            report.OpenDimensions = new Dictionary<string, Dictionary<string, string>>();
            report.EntryPoint = instance.SchemaReference.Href;
            var existingUnitIds = new HashSet<string>(UnitsStore.UnitsLoader.AllUnits.Keys);
            foreach (var unit in instance.Units.Where(unit => existingUnitIds.Add(unit.Id)))
            {
                report.Units.Add(unit.Id, unit.Measure);
            }
            foreach (string prefix in instance.Namespaces)
            {
                if (!string.IsNullOrEmpty(prefix) && prefix != "xmlns" && prefix != "xml")
                {
                    report.Namespaces.TryAdd(prefix, instance.Namespaces.LookupNamespace(prefix));
                }
            }
            // The report's storage path is resolved from its id. Its directory is created first so
            // the final write cannot fail on a missing folder.
            string reportPath = fileStorage.GetFileNameWithStoredData<XBRLCoreDomain.Report.Report>(report.Id);
            string? directoryName = IOProvider.IO.GetFullDirectoryName(reportPath);
            if (!await IOProvider.IO.DirectoryExistsAsync(directoryName))
            {
                await IOProvider.IO.CreateDirectoryAsync(directoryName);
            }

            if (checkBelonging)
            {
                tables = await structureTableService.StructureTablesAsync(report.EntryPoint, report.ContextPeriod, report.Parameters);
                foreach (var table in tables)
                {
                    unidataTemplatePreparator.UpdateHasKey(table, null);
                }
            }
            
            int boundedNum = 0;
            HashSet<int> serializedKeys = new HashSet<int>();
            try
            {
                // The whole JSON document is built in this memory stream. leaveOpen keeps the
                // stream usable after the writers are disposed, so it can be rewound and copied to
                // the file.
                using var stream = new MemoryStream();
                // UTF-8 without a byte-order mark.
                using (var streamWriter = new StreamWriter(stream, new UTF8Encoding(false), leaveOpen: true))
                using (var writer = new JsonTextWriter(streamWriter))
                {
                    writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                    writer.Indentation = 2;
                    writer.IndentChar = ' ';
                    
                    // Returns the number of facts actually written. Skipped facts and duplicate
                    // keys are not counted.
                    boundedNum = await SerializeReportToJsonAsync(writer, report, instance, openValues, checkBelonging, serializedKeys, uploadingErrors);
                }
                // Stored through the IO provider, replacing any earlier data stored for this report id.
                stream.Position = 0;
                await IOProvider.IO.WriteStreamToFileAsync(reportPath, stream, stream.Length);
                // The shortfall message is added after the file is stored. A partial load still
                // saves the facts that were written and only reports the gap.
                if (checkBelonging && boundedNum != instance.Facts.Count)
                {
                    uploadingErrors.AppendLine($"Загружено только {boundedNum} из {instance.Facts.Count} фактов для отчета с id={report.Id}");
                }
            }
            catch (Exception ex)
            {
                // On any failure a partly written file is removed, so no truncated data is left
                // for this report id. The error is rethrown as BadRequest with the original
                // message, including messages from the per-fact wrapper below.
                if (await IOProvider.IO.FileExistsAsync(reportPath))
                {
                    await IOProvider.IO.DeleteFileAsync(reportPath);
                }
                throw new ReportException(HttpStatusCode.BadRequest, ex.Message);
            }
            
            return uploadingErrors.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        private async Task<int> SerializeReportToJsonAsync(
            JsonTextWriter writer,
            XBRLCoreDomain.Report.Report report,
            Instance instance,
            HashSet<OpenValue> openValues,
            bool checkBelonging,
            HashSet<int> serializedKeys, 
            StringBuilder uploadingErrors)
        {
            // Counts facts written to the Datas array. The count drives the periodic flush and is
            // returned as the bounded count.
            int factCounter = 0;
            // Holds every key that was written. Equality, not the hash, decides duplicates, and
            // keys held here are not returned to the pool.
            var writtenKeys = new HashSet<UniData>();
            // Null properties are left out of the JSON for the metadata objects and the key/value
            // pairs.
            var serializer = new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            // The document is one object: the metadata properties, then a "Datas" array of
            // key/value pairs, then the open-dimension section written by SerializeOpenDimensions.
            await writer.WriteStartObjectAsync();
            await SerializeReportMetadata(writer, report, serializer);
            await writer.WritePropertyNameAsync("Datas");
            await writer.WriteStartArrayAsync();

            foreach (var fact in instance.Facts)
            {
                var uniData = uniDataPool.Get();
                bool kept = false;
                try
                {
                    // A pooled key may still carry the previous fact's members. Concept and Period
                    // are overwritten below, but the lists must be emptied.
                    uniData.TypedMembers.Clear();
                    uniData.ExplicitMembers.Clear();
                    
                    var context = instance.ContextsById[fact.ContextRef];
                    uniData.Concept = fact.Metric.Name;
                    uniData.Period = PeriodMapping(fact, context);

                    if (checkBelonging && !BelongsToTable(uniData, context))
                        continue;

                    if (context.Scenario != null)
                    {
                        // Open values are registered even when the key turns out to be a
                        // duplicate, so OpenDimensions can hold values from skipped facts.
                        ProcessScenario(openValues, context, uniData);
                    }

                    // Duplicates are detected by key equality, so two distinct keys that share
                    // a hash are both written.
                    var key = uniData.GetHashCode();
                    // Records the hash of every fact that reaches this point, duplicates included.
                    serializedKeys.Add(key);
                    if (!writtenKeys.Add(uniData))
                    {
                        uploadingErrors.AppendLine($"Дубликат ключа UniData: {key}");
                        continue;
                    }
                    kept = true;

                    // Сериализуем пару «KeyValuePair»
                    var pair = new KeyValuePair<UniData, CellItem.CellValue>(
                        key: uniData,
                        value: new CellItem.CellValue(fact.Value,
                            fact.UnitRef,
                            fact.Decimals,
                            fact.Precision)
                    );
                    // Newtonsoft writes a KeyValuePair as an object with Key and Value properties,
                    // so each array element holds the UniData key and its cell value.
                    serializer.Serialize(writer, pair);

                    factCounter++;
                    // Every 12,000 written facts the writer is flushed into the memory stream and
                    // a generation-0 collection is requested. For example, 30,000 facts cause two
                    // such pauses.
                    if (factCounter % 12_000 == 0)
                    {
                        await writer.FlushAsync();
                        GC.Collect(0);
                    }
                }
                catch (Exception e)
                {
                    // Any per-fact failure, including a period that cannot be mapped, is rethrown
                    // as BadRequest, naming the context ref, metric, value and original message.
                    throw new ReportException(HttpStatusCode.BadRequest, 
                        $"Ошибка при обработке факта с ContextRef '{fact.ContextRef}' в отчете {report.Id}. " +
                        $"Метрика: {fact.Metric?.Name}, " +
                        $"Значение: {fact.Value}, " +
                        $"Детали: {e.Message}");
                }
                finally
                {
                    // Returned in finally so the instance goes back to the pool on every path,
                    // including the skips, the duplicate-key continue and the rethrow, unless it
                    // is held as a written key.
                    if (!kept)
                    {
                        uniDataPool.Return(uniData);
                    }
                }
            }

            // The array is closed before the open dimensions are written, because those can only
            // be complete after every fact has been processed.
            await writer.WriteEndArrayAsync();
            await SerializeOpenDimensions(writer, report, openValues, serializer);
            await writer.WriteEndObjectAsync();
            await writer.FlushAsync();

            return factCounter;
        }

        private async Task SerializeReportMetadata(JsonTextWriter writer, XBRLCoreDomain.Report.Report report, JsonSerializer serializer)
        {
            await writer.WritePropertyNameAsync("Identifier");
            await writer.WriteValueAsync(report.Identifier);

            await writer.WritePropertyNameAsync("Id");
            await writer.WriteValueAsync(report.Id);

            await writer.WritePropertyNameAsync("CreationDate");
            // The round-trip "o" format keeps the full date, time and offset, so the value reads
            // back unchanged.
            await writer.WriteValueAsync(report.CreationDate.ToString("o"));

            await writer.WritePropertyNameAsync("EntryPoint");
            await writer.WriteValueAsync(report.EntryPoint);

            await writer.WritePropertyNameAsync("TaxonomyVersion");
            await writer.WriteValueAsync(report.TaxonomyVersion);

            await writer.WritePropertyNameAsync("ContextPeriod");
            // Complex metadata goes through the serializer rather than WriteValue, so nested
            // objects and dictionaries are written in full.
            serializer.Serialize(writer, report.ContextPeriod);

            await writer.WritePropertyNameAsync("Parameters");
            serializer.Serialize(writer, report.Parameters);

            await writer.WritePropertyNameAsync("CellDataTypeValue");
            serializer.Serialize(writer, report.CellDataTypeValue);

            await writer.WritePropertyNameAsync("Namespaces");
            serializer.Serialize(writer, report.Namespaces);

            await writer.WritePropertyNameAsync("Units");
            serializer.Serialize(writer, report.Units);
        }

        private void AddFacts(Instance instance, XBRLCoreDomain.Report.Report report)
        {
            // Numbers the next new context. The counter moves on only when the context returned
            // from the collection carries the current number.
            int contextCounter = 0;
            foreach (var keyValuePair in report.Data)
            {
                UniData uniData = keyValuePair.Key;
                Context newContext = CreateContext(uniData, report, contextCounter);
                // If the collection returns a context other than the new one, its number differs
                // and the counter is reused. For example, facts with keys K1, K1, K2 give contexts
                // A0, A0 and A1.
                newContext = instance.Contexts.GetAfterAdd(newContext);
                if (newContext.Number == contextCounter)
                {
                    contextCounter++;
                }
                
                string concept = uniData.Concept;
                // The concept must be prefixed. The text before the colon selects the fact's
                // namespace, so "p:X" is looked up under "p". A concept with no colon gives -1,
                // and Substring throws.
                int indexOfSeparator = concept.IndexOf(':');
                string unitRef = ExtractUnit(instance, report, keyValuePair, uniData);
                string decimals = ExtractDecimal(report, keyValuePair, uniData);
                string precision = ExtractPrecision(report, keyValuePair, uniData);
                
                Fact fact = new Fact(
                    newContext.Id, 
                    concept, 
                    unitRef, 
                    decimals, 
                    precision, 
                    keyValuePair.Value.Value,
                    instance.Namespaces.LookupNamespace(concept.Substring(0, indexOfSeparator)));
                instance.Facts.Add(fact);
            }
        }

        private Context CreateContext(UniData uniData, XBRLCoreDomain.Report.Report report, int contextNum)
        {
            // Context ids combine the running number with the report id, for example "A3_42". An
            // empty report identifier is replaced by a fixed value.
            Context newContext = new Context
            {
                Id = $"A{contextNum}_{report.Id}",
                Period = ConvertPeriod(uniData.Period),
                Entity = new Entity(
                    identifierURI: "http://www.cbr.ru", 
                    identifier: string.IsNullOrEmpty(report.Identifier) ? "1111111111111" : report.Identifier),
                Scenario = CreateScenario(uniData, report),
                Number = contextNum
            };
            return newContext;
        }
        
        private Scenario? CreateScenario(UniData uniData, XBRLCoreDomain.Report.Report report)
        {
            // A key with no dimension members gets no scenario at all rather than an empty one.
            if (!uniData.ExplicitMembers.Any() && !uniData.TypedMembers.Any())
                return null;
            
            return new Scenario
            {
                ExplicitMembers = uniData.ExplicitMembers
                    .Select(member =>
                    {
                        // Member names hold open-value ids; the stored prefixed name is mapped
                        // back (a name with no id is that name already) and the prefix removed,
                        // so "p:X" becomes local name "X" in the member's namespace.
                        var temp = UpdateMatcherService.ResolveOpenValue(report, member.Dimension.ToString(), member.Value.Name);
                        return new ExplicitMember((XmlQualifiedName)member.Dimension, 
                            new XmlQualifiedName(temp.Substring(temp.IndexOf(':') + 1, temp.Length - (temp.IndexOf(':') + 1)), member.Value.Namespace));
                    })
                    .ToList(),
                TypedMembers = uniData.TypedMembers
                    .Select(tMember =>
                    {
                        var temp = UpdateMatcherService.ResolveOpenValue(report, tMember.Dimension.ToString(), tMember.Value);
                        // Typed member values are open-value ids in the key and are resolved back
                        // to their text before being written.
                        return new TypedMember((XmlQualifiedName)tMember.Dimension, (XmlQualifiedName)tMember.Domain, temp);
                    })
                    .ToList()
            };
        }
        
        private XBRLInstance.Period ConvertPeriod(XBRLCoreDomain.Period.PeriodInstance period)
        {
            // A non-default instant gives an instant period. Otherwise the start and end dates are
            // used as a duration, even if they are default.
            if (period.Instant != default)
            {
                return new XBRLInstance.Period(period.Instant);
            }

            return new XBRLInstance.Period(period.StartDate, period.EndDate);
        }
        
        private string? ExtractUnit(Instance instance, 
            XBRLCoreDomain.Report.Report report, 
            KeyValuePair<UniData, CellItem.CellValue> keyValuePair, 
            UniData uniData)
        {
            // A unit set on the cell itself takes precedence. Otherwise the unit configured for
            // the key's cell data type is used.
            string unitId = keyValuePair.Value.UnitId;
            if (string.IsNullOrEmpty(unitId))
            {
                unitId = report.CellDataTypeValue[uniData.CellDataType].UnitId;
            }

            if (string.IsNullOrEmpty(unitId))
            {
                return null;
            }

            Unit? unit;
            // The global unit store is tried first. Only if the id is not there is a unit built
            // from the report's own custom measures, so a global definition wins when both exist.
            if (!UnitsStore.UnitsLoader.AllUnits.TryGetValue(unitId, out unit) 
                && report.Units.TryGetValue(unitId, out string measure))
            {
                unit = new Unit(unitId, measure);
            }
            
            // An id found in neither place leaves the fact without a unit.
            if (unit != null)
            {
                instance.Units.Add(unit);
                return unit.Id;
            }
            return null;
        }
        
        private string ExtractDecimal(XBRLCoreDomain.Report.Report report, KeyValuePair<UniData, CellItem.CellValue> keyValuePair, UniData uniData)
        {
            // As with units, an empty cell value falls back to the cell data type setting.
            if (string.IsNullOrEmpty(keyValuePair.Value.Decimal))
            {
                return report.CellDataTypeValue[uniData.CellDataType].Decimal;
            }
            return keyValuePair.Value.Decimal;
        }
        
        private string ExtractPrecision(XBRLCoreDomain.Report.Report report, KeyValuePair<UniData, CellItem.CellValue> keyValuePair, UniData uniData)
        {
            if (string.IsNullOrEmpty(keyValuePair.Value.Precision))
            {
                return report.CellDataTypeValue[uniData.CellDataType].Precision;
            }
            return keyValuePair.Value.Precision;
        }

        private bool BelongsToTable(UniData uniData, Context context)
        {
            // The key is built from the raw scenario members, so it matches template keys
            // expressed in instance values rather than open-value ids.
            UniData membershipKey = new UniData
            {
                Concept = uniData.Concept,
                Period = uniData.Period
            };

            if (context.Scenario != null)
            {
                membershipKey.TypedMembers.AddRange(context.Scenario.TypedMembers.Select(MembersMapper.Typed));
                membershipKey.ExplicitMembers.AddRange(context.Scenario.ExplicitMembers.Select(MembersMapper.Explicit));
            }
            // A fact belongs when any loaded table has a template with an equal key.
            return tables.Any(table => table.UniDataTemplates.TryGetValue(membershipKey, out _));
        }
        

        private void ProcessScenario(HashSet<OpenValue> openValues, Context context, UniData uniData)
        {
            foreach (var typedMember in context.Scenario.TypedMembers)
            {
                var tMember = MembersMapper.Typed(typedMember);
                OpenValue tempValue = new OpenValue(
                    tMember.Dimension.ToString(),
                    tMember.Value
                );
                // An equal open value already in the set is reused, so identical member values
                // from many facts share one id.
                tempValue = openValues.GetAfterAdd(tempValue);
                tMember.Value = tempValue.ID;
                uniData.TypedMembers.Add(tMember);
            }
            foreach (var explicitMember in context.Scenario.ExplicitMembers)
            {
                var exMember = MembersMapper.Explicit(explicitMember);
                OpenValue tempValue = new OpenValue(
                    exMember.Dimension.ToString(),
                    explicitMember.Value.GetNameWithPrefix());
                tempValue = openValues.GetAfterAdd(tempValue);
                exMember.Value.Name = tempValue.ID;
                uniData.ExplicitMembers.Add(exMember);
            }
        }
        
        
        private XBRLCoreDomain.Period.PeriodInstance PeriodMapping(XBRLInstance.Fact fact, XBRLInstance.Context context)
        {
            // An instant takes precedence. A duration needs both dates to be set, and a context
            // with neither form is rejected as UnsupportedMediaType.
            if (context.Period.Instant != default)
            {
                // Dates are reduced to yyyy-MM-dd, so any time of day in the context is dropped
                // from the key.
                return new XBRLCoreDomain.Period.PeriodInstance(context.Period.Instant.ToString("yyyy-MM-dd"));
            }
            if (context.Period.StartDate != default && context.Period.EndDate != default)
            {
                return new XBRLCoreDomain.Period.PeriodInstance(context.Period.StartDate.ToString("yyyy-MM-dd"), context.Period.EndDate.ToString("yyyy-MM-dd"));
            }
            
            throw new ReportException(HttpStatusCode.UnsupportedMediaType, "Не удалось получить период из факта " + fact.Metric.Name + " со значением " + fact.Value);
        }
    }
}
