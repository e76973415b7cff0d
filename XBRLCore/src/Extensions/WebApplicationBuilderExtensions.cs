namespace XBRLCore.Extensions
{
    /// <summary>
    /// Класс расширения для приложения
    /// </summary>
    public static class WebApplicationBuilderExtensions
    {
        /// <summary>
        /// Добавление авторизации
        /// </summary>
        /// <param name="builder">Приложение</param>
        /// <returns>Приложение с добавленной авторизацией</returns>
        public static WebApplicationBuilder AddAppAuthetication(this WebApplicationBuilder builder)
        {
            // Every origin is allowed unless the Cors:AllowedOrigins setting lists the allowed ones.
            var allowedOrigins = builder.Configuration.GetSection("Cors:AllowedOrigins").Get<string[]>();

            // This only registers the policy. It takes effect where the pipeline calls UseCors.
            builder.Services.AddCors(options =>
            {
                options.AddDefaultPolicy(c =>
                {
                    // With AllowCredentials, a wildcard origin is not permitted, so the request's
                    // own origin is checked and echoed back. The comparison ignores case.
                    c.AllowCredentials()
                        .SetIsOriginAllowed(origin => allowedOrigins == null || allowedOrigins.Contains(origin, StringComparer.OrdinalIgnoreCase))
                        .AllowAnyHeader()
                        .AllowAnyMethod();
                });
            });

            return builder;
        }
    }
}
