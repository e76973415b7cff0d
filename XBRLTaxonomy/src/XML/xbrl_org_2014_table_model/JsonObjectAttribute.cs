/*
 * Declares an internal marker attribute that holds no data and does nothing by itself.
 */
using System;

namespace XBRLTaxonomy.XML.xbrl_org_2014_table_model
{
    internal class JsonObjectAttribute : Attribute
    {
        /// <summary>
        /// It takes no arguments, so applying it records only that it is there.
        /// </summary>
        public JsonObjectAttribute()
        {
        }
    }
}
