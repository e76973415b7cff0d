/*
 * Builds an UploadReportDTO from the request's value provider. It uses the same key-by-key reading
 * as the create binder, but adds a boolean CheckMembership and has no Identifier, EntryPoint or
 * Units. Parameters is parsed from JSON text into a string dictionary only when non-empty. The
 * result is always reported as a successful binding.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using XBRLCoreDomain.Period;
using XBRLCoreService.DTO.CreateUploadReport;

namespace XBRLCore.Infrastructure {
    public class CustomUploadReportDTOBinder : IModelBinder {
        public Task BindModelAsync(ModelBindingContext bindingContext) {

            var parametersValue = bindingContext.ValueProvider.GetValue("Parameters").ToString();
            // TryParse accepts "true" or "false" in any letter case, with surrounding whitespace.
            // A missing key, empty text or anything else leaves checkMembership false, so the
            // returned bool is discarded.
            _ = bool.TryParse(bindingContext.ValueProvider.GetValue("CheckMembership").ToString(), out var checkMembership);

            var result = new UploadReportDTO {
                CheckMembership = checkMembership,
                PredefinedId = bindingContext.ValueProvider.GetValue("PredefinedId").ToString(),
                ContextPeriod = new ContextPeriod {
                    Instant = bindingContext.ValueProvider.GetValue("ContextPeriod.Instant").ToString(),
                    DurationStart = bindingContext.ValueProvider.GetValue("ContextPeriod.DurationStart").ToString(),
                    DurationEnd = bindingContext.ValueProvider.GetValue("ContextPeriod.DurationEnd").ToString()
                }
            };

            if (!string.IsNullOrEmpty(parametersValue)) {
                // JSON that is not a flat string-to-string object throws here instead of yielding
                // a failed binding.
                result.Parameters = JsonSerializer.Deserialize<Dictionary<string, string>>(parametersValue);
            }
            bindingContext.Result = ModelBindingResult.Success(result);
            return Task.CompletedTask;
        }
    }
}
