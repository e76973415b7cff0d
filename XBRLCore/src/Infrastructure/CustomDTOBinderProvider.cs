/*
 * Chooses a custom binder by the exact model type, UploadReportDTO or CreateReportDTO.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using XBRLCoreService.DTO.CreateUploadReport;

namespace XBRLCore.Infrastructure {
    public class CustomDTOBinderProvider : IModelBinderProvider {
        public IModelBinder GetBinder(ModelBinderProviderContext context) {

            // Both binders are created anew on each call, before the type check.
            IModelBinder _uploadReportDTOBinder = new CustomUploadReportDTOBinder();
            IModelBinder _createReportDTOBinder = new CustomCreateReportDTOBinder();

            if (context.Metadata.ModelType == typeof(UploadReportDTO)) {
                return _uploadReportDTOBinder;
            }
            else if (context.Metadata.ModelType == typeof(CreateReportDTO)) {
                return _createReportDTOBinder;
            }
            // Returning null lets MVC try the next provider for every other type.
            return null;
        }
    }
}
