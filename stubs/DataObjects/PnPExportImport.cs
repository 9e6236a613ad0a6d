// Stand-in for the host's export/import contract (Autodesk.ProcessPower.DataObjects): a map between a
// project's classes and an external sheet (class maps, property pairs, value maps), and the source
// and target interfaces a data exchange reads from and writes to.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Autodesk.ProcessPower.DataObjects
{
    /// <summary>One value of a property and the name it takes outside.</summary>
    public class PnPValueMap
    {
        public PnPValueMap(string valueName, string externalValueName) { ValueName = valueName; ExternalValueName = externalValueName; }
        public string ValueName { get; }
        public string ExternalValueName { get; }
    }

    /// <summary>A class property, the external column it maps to, and its value maps.</summary>
    public class PnPPropertyPair
    {
        public PnPPropertyPair(string classPropertyName, string externalPropertyName, bool used)
        {
            ClassPropertyName = classPropertyName;
            ExternalPropertyName = externalPropertyName;
            Used = used;
        }
        public string ClassPropertyName { get; }
        public string ExternalPropertyName { get; }
        public bool Used { get; set; }
        public List<PnPValueMap> ValueMaps { get; } = new List<PnPValueMap>();

        public PnPValueMap FindValueMapByName(string valueName)
        {
            return ValueMaps.FirstOrDefault(v => string.Equals(v.ValueName, valueName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>How one class maps to an external object (a sheet): its property pairs and key properties.</summary>
    public class PnPClassMap
    {
        public PnPClassMap(string className, string externalObjectName) { ClassName = className; ExternalObjectName = externalObjectName; }
        public string ClassName { get; }
        public string ExternalObjectName { get; }
        public List<PnPPropertyPair> PropertyPairs { get; } = new List<PnPPropertyPair>();
        /// <summary>Class properties that identify a row outside.</summary>
        public StringCollection UIDPropertyNames { get; } = new StringCollection();

        public PnPPropertyPair FindPairByClassPropertyName(string name)
        {
            return PropertyPairs.FirstOrDefault(p => PnPDatabase.CompareIdentifiers(p.ClassPropertyName, name) == 0);
        }

        public PnPPropertyPair FindPairByExternalPropertyName(string name)
        {
            return PropertyPairs.FirstOrDefault(p => string.Equals(p.ExternalPropertyName, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Class maps by class name.</summary>
    public class ClassPropertyMaps
    {
        private readonly Dictionary<string, PnPClassMap> m_maps = new Dictionary<string, PnPClassMap>(StringComparer.OrdinalIgnoreCase);
        public void Add(PnPClassMap map) { m_maps[map.ClassName] = map; }
        public bool Contains(string className) { return className != null && m_maps.ContainsKey(className); }
        public PnPClassMap this[string className] { get { return m_maps[className]; } }
    }

    public class PnPMap
    {
        public ClassPropertyMaps ClassPropertyMaps { get; } = new ClassPropertyMaps();
    }

    /// <summary>Rows to export, read one at a time after Prepare.</summary>
    public interface PnPExportSource
    {
        void Prepare(PnPMap map);
        bool Next();
        string this[string propname] { get; }
        List<string> GetPropertyNames();
        bool IsReadOnly(string colname);
        int NumProperties { get; }
        string SheetName { get; }
    }

    /// <summary>Rows being imported, read one at a time after Prepare.</summary>
    public interface PnPImportTarget
    {
        void Prepare(PnPMap map);
        bool Next();
        void Reset();
        void Finish();
        string this[string col] { get; }
        StringCollection getPropertyNames();
    }
}
