/*
 * Parameterless attribute, usable only on methods, with no data or behaviour.
 */
using System;

namespace XBRLCore.Infrastructure {
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LogReportMetadataAttribute : Attribute {

        public LogReportMetadataAttribute() {
        }
    }
}
