/*
 * Builds a CreateReportDTO from the request's value provider, reading each field by its literal
 * key and nesting the three ContextPeriod keys. Parameters and Units arrive as JSON text and are
 * parsed into string dictionaries. Binding is reported as successful whatever the keys hold.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using XBRLCoreDomain.Period;
using XBRLCoreService.DTO.CreateUploadReport;

namespace XBRLCore.Infrastructure {
    public class CustomCreateReportDTOBinder : IModelBinder {
        public Task BindModelAsync(ModelBindingContext bindingContext) {

            // StringValues.ToString gives an empty string for an absent key and joins repeated
            // values with commas, so every field below receives a string.
            var parametersValue = bindingContext.ValueProvider.GetValue("Parameters").ToString();
            var unitsValue = bindingContext.ValueProvider.GetValue("Units").ToString();

            var result = new CreateReportDTO {
                PredefinedId = bindingContext.ValueProvider.GetValue("PredefinedId").ToString(),
                Identifier = bindingContext.ValueProvider.GetValue("Identifier").ToString(),
                EntryPoint = bindingContext.ValueProvider.GetValue("EntryPoint").ToString(),
                ContextPeriod = new ContextPeriod {
                    Instant = bindingContext.ValueProvider.GetValue("ContextPeriod.Instant").ToString(),
                    DurationStart = bindingContext.ValueProvider.GetValue("ContextPeriod.DurationStart").ToString(),
                    DurationEnd = bindingContext.ValueProvider.GetValue("ContextPeriod.DurationEnd").ToString()
                }
            };

            // Only non-empty text is parsed; otherwise Parameters is not assigned here, and JSON
            // that is not a flat string map throws from Deserialize.
            if (!string.IsNullOrEmpty(parametersValue)) {
                result.Parameters = JsonSerializer.Deserialize<Dictionary<string, string>>(parametersValue);
            }
            if (!string.IsNullOrEmpty(unitsValue)) {
                result.Units = JsonSerializer.Deserialize<Dictionary<string, string>>(unitsValue);
            }
            // Success is set even when every key was missing.
            bindingContext.Result = ModelBindingResult.Success(result);
            return Task.CompletedTask;
        }
    }
}
