/*
 * Extends UniData with the export key, period type, labels and tag a template needs. Equality
 * requires matching ExportKey, Tag and XbrlPeriodType plus base equality, so Label and
 * PreferredLabel never count. The hash combines the same three values with the base hash.
 */
using Newtonsoft.Json;
using System;
using XBRLCoreDomain.Period;
using XBRLCoreDomain.Report;

namespace XBRLCoreDomain.Template
{
    public record UniDataTemplate : UniData
    {
        public string ExportKey { get; set; }

        public XbrlPeriodType XbrlPeriodType { get; set; }

        /// <summary>
        /// Newtonsoft omits this property when it is null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PreferredLabel { get; set; }

        public string Label { get; set; }

        public string Tag { get; set; }

        public virtual bool Equals(UniDataTemplate other)
        {
            if (other == null)
                return false;

            return this.ExportKey == other.ExportKey
                && this.Tag == other.Tag
                && this.XbrlPeriodType == other.XbrlPeriodType
                && base.Equals(other);
        }

        public override int GetHashCode() => HashCode.Combine(ExportKey, Tag, XbrlPeriodType, base.GetHashCode());
    }
}
