/*
 * Loads the unit catalogue from UnitsStore/UnitsFullList.xml on first access and keeps it as a
 * dictionary keyed by unit Id for later lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using XBRLInstance;

namespace XBRLCoreService.UnitsStore
{
    [XmlRoot("listUnits")]
    public class Units
    {
        [XmlArray(ElementName = "ListUnitsAll")]
        public List<Unit> AllUnits;
    }

    public static class UnitsLoader
    {
        private static Dictionary<string, Unit> allUnits;
        public static Dictionary<string, Unit> AllUnits
        {
            get
            {
                if (allUnits == null)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Units));
                    using (StreamReader reader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnitsStore", "UnitsFullList.xml")))
                    {
                        var units = ((Units)serializer.Deserialize(reader)).AllUnits;
                        // ToDictionary throws on a repeated Id. In that case, as with a missing
                        // file, allUnits stays null and the next access tries to load again.
                        allUnits = units.ToDictionary(x => x.Id, y => y);
                    }
                }
                return allUnits;   
            }
        }
    }
}
