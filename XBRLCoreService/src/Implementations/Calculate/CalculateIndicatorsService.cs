/*
 * Runs a report's AG controls against its XBRL instance and writes each failing control's computed
 * value back into that instance as a new fact. The report is turned into an instance, and the work
 * is queued through Monitoring under the report's taxonomy version and entry point. Inside, an
 * AssertionEvaluator loads the taxonomy and the serialized instance. For every failing result, the
 * DimensionValueEvaluator (its Variables reset per result) supplies the target filters and typed
 * dimension values. CreateContext builds a context from them, and the context and fact are added
 * to the instance, which is reloaded before going on. If anything was written, the report is
 * rebuilt from the instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Xml;
using XBRLConverter.Assertion.Facade;
using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.LogData;
using XBRLCoreDomain.Report;
using XBRLCoreService.Implementations.Calculate.DimensionValue;
using XBRLCoreService.Interfaces.Calculate;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Scheduler;
using XBRLCoreService.TaxonomyAdaper;
using XBRLInstance;
using XBRLInstance.Factory;
using XBRLTaxonomy.Utilities;
using XBRLCoreException.Exceptions;
using XBRLCoreService.Utilities;

namespace XBRLCoreService.Implementations.Calculate
{
    using Period = XBRLInstance.Period;
    using Report = XBRLCoreDomain.Report.Report;

    public class CalculateIndicatorsService : ICalculateIndicatorsService
    {
        private readonly ITransformService transformService;
        /// <summary>
        /// One provider per service, used only to serialize the instance into streams for the
        /// evaluator.
        /// </summary>
        private readonly InstanceProvider instanceProvider = new();
        private readonly ILogger<CalculateIndicatorsService> logger;

        public CalculateIndicatorsService(IServiceProvider serviceProvider, ILogger<CalculateIndicatorsService> logger)
        {
            // GetService returns null when ITransformService is not registered, and the first call
            // on it would then fail.
            transformService = serviceProvider.GetService<ITransformService>();
            this.logger = logger;
        }

        public async Task<Report> EvaluateAG_ControlsAsync(Report report, DimensionValueEvaluator dimensionValueEvaluator, string roleName = null)
        {
            // The instance is built before queuing; the queued work changes this same object, and
            // the report is rebuilt from it.
            var instance = transformService.GetXbrlReport(report);
            // The queued work returns the report that was passed in, so callers get the same
            // object back.
            return await Monitoring<Report>.AddTaskAsync(new LoadingRequest<Report>(report.TaxonomyVersion, report.EntryPoint, async () =>
            {
                var taxonomyLoader = new TaxonomyLoaderToAddressChangerAdapter(report.TaxonomyVersion);
                var taxonomyInfo = new TaxonomyInfoAdaper(TaxonomyReader.Taxonomy);
                AssertionEvaluator assertionEvaluator = new(taxonomyLoader, taxonomyInfo);

                // The stream is disposed when the queued work ends; rewinding it lets the
                // evaluator read the serialized instance from its start.
                using var instanceData = instanceProvider.SaveToStream(instance);
                instanceData.Seek(0, SeekOrigin.Begin);

                // The processor returned by Init is the one controls are fetched from and
                // evaluated with; the entry point path comes from the shared
                // TaxonomyReader.Taxonomy.
                var formulaProcessor = assertionEvaluator.Init(TaxonomyReader.Taxonomy.PathToEntryPoint, false);
                assertionEvaluator.LoadXBRLInstance(instanceData);
                // countErrors is the size of the error list after the previous control; flag
                // records whether any fact was written.
                var countErrors = 0;
                var flag = false;
                // Controls are chosen by roleName (null when not given) and by the evaluator's
                // ControlsName, e.g. "AGC" for CalculateIndicatorsEvaluator.
                foreach (var valueAssertion in formulaProcessor.GetAllAG_Controls(roleName, dimensionValueEvaluator.ControlsName))
                {
                    try
                    {
                        valueAssertion.EvaluateAssertion(formulaProcessor, (msg) => logger.LogError(msg));
                    }
                    catch (Exception e)
                    {
                        // Any exception stops the whole run: it is wrapped with status 500 and the
                        // control's Id, and nothing is rebuilt into the report.
                        throw new ReportException(HttpStatusCode.InternalServerError, $"Ошибка при выполнении контроля {valueAssertion.Id}", e);
                    }

                    // The engine puts each failure at the front of the list, one per failing
                    // binding, so the entries in front of the ones counted before this control are
                    // its own results.
                    var results = formulaProcessor.EvaluationResults.Errors.Take(formulaProcessor.EvaluationResults.Errors.Count - countErrors).ToList();
                    // Example: after the first control the list holds 3 errors; if the second adds
                    // 2, Count is 5, so 5 - 3 = 2 front entries are taken and countErrors becomes
                    // 5.
                    countErrors = formulaProcessor.EvaluationResults.Errors.Count;
                    foreach (var result in results)
                    {
                        flag = true;
                        // Null when no variable id starts with "GEV_"; the fact is then written
                        // with a null value.
                        var value = result.Variables.FirstOrDefault(x => x.Id.StartsWith("GEV_", StringComparison.Ordinal))?.Value;
                        // The unit is that of the first "OBJFV_" variable bound to a fact with a unit.
                        var unit = result.Variables.FirstOrDefault(x => x.Id.StartsWith("OBJFV_", StringComparison.Ordinal) && !string.IsNullOrEmpty(x.UnitName))?.UnitName;
                        // Must be set before GetTargetFilters and CreateContext, since the
                        // evaluator reads the current result's variables to find dimension values.
                        dimensionValueEvaluator.Variables = result.Variables;
                        var filters = dimensionValueEvaluator.GetTargetFilters(valueAssertion);

                        var context = CreateContext(filters, dimensionValueEvaluator);

                        // The context returned by GetAfterAdd is kept, so the fact below refers to
                        // its Id.
                        context = instance.Contexts.GetAfterAdd(context);
                        // Requires a ConceptNameFilter among the target filters; the first concept
                        // name it lists becomes the fact's concept, and its prefix gives the
                        // fact's namespace.
                        var concept = ((ConceptNameFilter)filters.FirstOrDefault(x => x is ConceptNameFilter)).ConceptNameValues.FirstOrDefault();
                        var newProductionOrServiceProvision = new Fact(context.Id, concept, unit, null, null, value, TaxonomyReader.Taxonomy.NamsepaceManager.LookupNamespace(concept.GetPrefix()));

                        newProductionOrServiceProvision = instance.Facts.GetAfterAdd(newProductionOrServiceProvision);

                        // Sets the value again on the object GetAfterAdd returned, so that object
                        // holds the computed value even if it is not the one just built.
                        newProductionOrServiceProvision.Value = value;
                        // The updated instance is serialized and reloaded after every written
                        // fact, so later controls are evaluated against it; each stream is
                        // disposed at the end of its loop pass.
                        using var instanceData2 = instanceProvider.SaveToStream(instance);
                        assertionEvaluator.LoadXBRLInstance(instanceData2);
                    }
                }
                // With no failing result the instance is untouched and the report is returned as
                // it came.
                if (flag)
                {
                    // Rebuilt in memory (Data and OpenDimensions together): the callers save the returned report.
                    await transformService.TransformInstanceToReportAsyncTemporary(instance, report, false);
                }

                return report;
            }, false));
        }

        /// <summary>
        /// Builds a context with a fresh "m"-prefixed GUID id, a fixed entity, and the period and
        /// scenario members that the target filters describe; filters of other kinds, such as the
        /// concept name filter, add nothing. An instant filter replaces the whole period, while
        /// start and end filters set dates on an existing or new period, so their order matters
        /// when both kinds appear. Scenario is created only when a dimension filter is present.
        /// </summary>
        private Context CreateContext(IEnumerable<Filter> targetFilters, DimensionValueEvaluator dimensionValueEvaluator)
        {
            Context context = new()
            {
                Id = "m" + Guid.NewGuid().ToString(),
                Entity = new Entity("http://www.cbr.ru", "1111111111111")
            };
            foreach (var targetFilter in targetFilters)
            {
                switch (targetFilter)
                {
                    case PeriodInstantFilter periodInstantFilter:
                        {
                            context.Period = new Period(periodInstantFilter.DateT);
                            break;
                        }
                    case PeriodStartFilter periodInstantFilter:
                        {
                            context.Period ??= new Period();
                            context.Period.StartDate = periodInstantFilter.DateT;
                            break;
                        }
                    case PeriodEndFilter periodInstantFilter:
                        {
                            context.Period ??= new Period();
                            context.Period.EndDate = periodInstantFilter.DateT;
                            break;
                        }
                    case ExplicitDimensionFilter explicitFilter:
                        {
                            context.Scenario ??= new Scenario();
                            ExplicitMember exlpicitMember = GetExplicitMember(explicitFilter);
                            context.Scenario.ExplicitMembers.Add(exlpicitMember);
                            break;
                        }
                    case TypedDimensionFilter typedDimensionFilter:
                        {
                            context.Scenario ??= new Scenario();
                            var typedMember = GetTypedMember(typedDimensionFilter, dimensionValueEvaluator);
                            context.Scenario.TypedMembers.Add(typedMember);
                            break;
                        }
                    default:
                        break;
                }
            }
            return context;
        }

        /// <summary>
        /// Splits the filter's "prefix:name" dimension (e.g. "dim-int:ID_SubjectReportingTaxis"
        /// gives "dim-int" and "ID_SubjectReportingTaxis", the +1 skipping the colon). It then
        /// finds the dimension concept in the taxonomy for its typed domain and takes the member
        /// value from the evaluator.
        /// </summary>
        private TypedMember GetTypedMember(TypedDimensionFilter typedDimensionFilter, DimensionValueEvaluator dimensionValueEvaluator)
        {
            var prefix = typedDimensionFilter.Dimension.GetPrefix();
            var name = typedDimensionFilter.Dimension[(prefix.Length + 1)..];
            var nameSpace = TaxonomyReader.Taxonomy.NamsepaceManager.LookupNamespace(prefix);

            var qname = new XmlQualifiedName(name, nameSpace);
            var domainRef = TaxonomyReader.Taxonomy.GetConceptByQname(qname).TypedDomainRef.GetDomain();

            return new TypedMember(new XmlQualifiedName(prefix + ":" + name, nameSpace), new XmlQualifiedName(domainRef, nameSpace), dimensionValueEvaluator.GetDimensionValue(prefix, name));
        }

        /// <summary>
        /// Splits the dimension and the first member in MembersModel the same way and resolves both
        /// prefixes to namespaces; only that first member is used, so MembersModel must not be
        /// empty.
        /// </summary>
        private ExplicitMember GetExplicitMember(ExplicitDimensionFilter explicitFilter)
        {
            var prefix = explicitFilter.Dimension.GetPrefix();
            var name = explicitFilter.Dimension[(prefix.Length + 1)..];
            var nameSpace = TaxonomyReader.Taxonomy.NamsepaceManager.LookupNamespace(prefix);

            var dimension = explicitFilter.MembersModel[0];
            var dimPrefix = dimension.QName.GetPrefix();
            var dimName = dimension.QName[(dimPrefix.Length + 1)..];
            var dimNameSpace = TaxonomyReader.Taxonomy.NamsepaceManager.LookupNamespace(dimPrefix);

            return new ExplicitMember(new XmlQualifiedName(name, nameSpace), new XmlQualifiedName(dimName, dimNameSpace));
        }
    }
}
