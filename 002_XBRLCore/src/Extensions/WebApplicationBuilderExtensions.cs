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
            builder.Services.AddCors(options =>
            {
                options.AddDefaultPolicy(c =>
                {
                    c.AllowCredentials()
                        .SetIsOriginAllowed(origin => true)
                        .AllowAnyHeader()
                        .AllowAnyMethod();
                });
            });

            return builder;
        }
    }
}
