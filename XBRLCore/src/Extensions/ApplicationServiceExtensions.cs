/*
 * Registers everything the web API needs in the dependency-injection container: controllers with
 * their JSON settings, Swagger with a header token scheme, raised request-size limits, logging,
 * and the taxonomy, report, storage and calculation services. Lifetimes differ per service:
 * singletons are shared for the whole process, scoped services live for one request, and transient
 * ones are created on each resolution. The method only adds registrations and returns the same
 * collection, so calls can be chained.
 */
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.ObjectPool;
using Microsoft.OpenApi.Models;
using System.Text.Json.Serialization;
using XBRLCore.Logger;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.Calculate;
using XBRLCoreService.Implementations.Export;
using XBRLCoreService.Implementations.Log;
using XBRLCoreService.Implementations.Report;
using XBRLCoreService.Implementations.Taxonomy;
using XBRLCoreService.Implementations.XRBL;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreService.Interfaces.Calculate;
using XBRLCoreService.Interfaces.Export;
using XBRLCoreService.Interfaces.Log;
using XBRLCoreService.Interfaces.Report;
using XBRLCoreService.Interfaces.Taxonomy;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Serialization;

namespace XBRLCore.Extensions
{
    /// <summary>
    /// Класс расширения для сервисов приложения
    /// </summary>
    public static class ApplicationServiceExtensions
    {
        /// <summary>
        /// Добавление сервисов
        /// </summary>
        /// <param name="services">Коллекция сервисов</param>
        /// <returns>Коллекция сервисов после регистрации</returns>
        public static IServiceCollection AddApplicationServices(this IServiceCollection services)
        {
            services.AddControllers().AddJsonOptions(opt =>
            {
                opt.JsonSerializerOptions.Converters.Add(new DictionaryKeyJsonConverter());
                // Serializing or deserializing an object graph nested deeper than 64 levels throws
                // a JsonException.
                opt.JsonSerializerOptions.MaxDepth = 64;
            });
            services.AddEndpointsApiExplorer();
            services.AddSwaggerGen(config =>
            {
                config.SwaggerDoc("v1", new OpenApiInfo { Title = "XBRLCore", Version = "V1" });
                // Describes an API key sent in a request header named AuthorizationToken, so
                // Swagger UI shows a field for entering the token.
                config.AddSecurityDefinition("AuthorizationToken", new OpenApiSecurityScheme
                {
                    Name = "AuthorizationToken",
                    Type = SecuritySchemeType.ApiKey,
                    In = ParameterLocation.Header,
                    Description = "Введите токен авторизации"
                });
                // The reference Id must match the scheme name defined above, or the requirement
                // points at nothing; the string array is empty because API keys have no scopes.
                config.AddSecurityRequirement(new OpenApiSecurityRequirement
                {
                    {
                        new OpenApiSecurityScheme
                        {
                            Reference = new OpenApiReference
                            {
                                Type = ReferenceType.SecurityScheme,
                                Id = "AuthorizationToken"
                            }
                        },
                        new string[] {}
                    }
                });

                // The documentation XML is expected beside the binaries under the executing
                // assembly's name; the true flag also takes controller summaries from that file,
                // unlike the two library files below.
                var xmlFile = $"{System.Reflection.Assembly.GetExecutingAssembly().GetName().Name}.xml";
                config.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, xmlFile), true);
                config.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, "XBRLCoreService.xml"), false);
                config.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, "XBRLCoreDomain.xml"), false);
            });
            // Together with the form limits below, this lets request bodies and multipart uploads
            // go up to int.MaxValue bytes instead of being cut off by smaller limits.
            services.Configure<Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions>(x =>
                    x.Limits.MaxRequestBodySize = int.MaxValue
            );
            services.Configure<FormOptions>(x =>
            {
                x.ValueLengthLimit = int.MaxValue;
                x.MultipartBodyLengthLimit = int.MaxValue;
            });

            // The same LogService class is registered both as ILogService and as a background
            // hosted service.
            services.AddSingleton<ILogService, LogService>();
            services.AddHostedService<LogService>();
            services.AddScoped<ITestInfoService, TestInfoService>();

            // Consumers can take this provider and create object pools from it.
            services.AddSingleton<DefaultObjectPoolProvider>();

            // Messages below Information, such as Debug and Trace, are dropped.
            services.AddLogging().Configure<LoggerFilterOptions>(c => c.MinLevel = LogLevel.Information);
            // Only the non-generic ILogger resolves to FileLogger; the ILogger<T> taken by
            // controllers still comes from the logging factory.
            services.AddSingleton<ILogger, FileLogger>();

            services.AddScoped<ITaxonomyService, TaxonomyService>();
            services.AddScoped<IEvaluatorService, EvaluatorService>();
            services.AddTransient<IEntryPointService, EntryPointService>();
            services.AddScoped<ILabelService, LabelService>();
            services.AddTransient<IParameterService, ParameterService>();
            services.AddScoped<IPeriodService, PeriodService>();
            services.AddScoped<IStructureTableService, StructureTableService>();
            services.AddScoped<IUnionControlService, UnionControlService>();
            services.AddTransient<IValidationService, ValidationService>();

            services.AddTransient<IReportService, ReportService>();
            // As a singleton this service outlives every request, so it must not keep scoped
            // services such as the ones registered around it.
            services.AddSingleton<IReportCleanupService, ReportCleanupService>();
            services.AddScoped<ITransformService, TransformService>();
            services.AddTransient<IUpdaterService, UpdaterService>();
            services.AddScoped<IUpdateMatcherService, UpdateMatcherService>();
            services.AddScoped<IUnidataTemplatePreparator, UnidataTemplatePreparator>();
            services.AddScoped<IOpenMatcherService, OpenMatcherService>();
            services.AddTransient<IOpenerService, OpenerService>();
            services.AddScoped<IImportContentService, ImportContentService>();
            services.AddTransient<IImportService, ImportService>();
            services.AddTransient<IReportDataService, ReportDataService>();

            // Three IStorage implementations are registered: a single IStorage resolves to the
            // last one, TaxonomyFileStorage, while IEnumerable<IStorage> yields all three in this
            // order.
            services.AddScoped<IStorage, EntityFileStorage>();
            services.AddScoped<IStorage, ReportFileStorage>();
            services.AddScoped<IStorage, TaxonomyFileStorage>();
            // Lets ReportFileStorage be injected by its class; within a scope this is a separate
            // instance from the one in the IStorage list.
            services.AddScoped<ReportFileStorage>();

            services.AddScoped<ICalculateIndicatorsService, CalculateIndicatorsService>();
            services.AddScoped<IEnumFinderService, EnumFinderService>();
            services.AddTransient<IHierarchicalMatixRowService, HierarchicalMatixRowService>();
            services.AddTransient<IMatrixExportService, MatrixExportService>();
            return services;
        }
    }
}
