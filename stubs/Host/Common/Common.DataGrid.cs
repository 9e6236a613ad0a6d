// Stand-in for the host's common library (Autodesk.ProcessPower.Common): named collection items and
// usage waypoints (a record of what a command did, written to the trace log).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Autodesk.ProcessPower.Common
{
    [Serializable]
    public class PnPCollectionItem
    {
        public PnPCollectionItem() { Name = string.Empty; }
        public PnPCollectionItem(string name) { Name = name; }
        public string Name { get; set; }
    }

    /// <summary>A usage waypoint: a named event with attributes, logged once with its outcome.</summary>
    public class PnPCIPWayPoint
    {
        public static string s_DMImport = "DMImport";

        private readonly List<string> m_attributes = new List<string>();

        public PnPCIPWayPoint(string name, string action, bool enabled) { Name = name; Action = action; Enabled = enabled; }

        public string Name { get; }
        public string Action { get; }
        public bool Enabled { get; }
        public IList<string> Attributes { get { return m_attributes; } }

        public void AddAttribute(string element, string attribute, string value) { m_attributes.Add(element + "." + attribute + "=" + value); }
        public void AddAttribute(string element, string attribute, int value) { AddAttribute(element, attribute, value.ToString()); }

        /// <summary>Writes the waypoint with its result (1 done, 0 not) to the trace log.</summary>
        public void LogCIP(int result)
        {
            if (Enabled)
                Trace.WriteLine(string.Format("CIP {0} {1} result={2} {3}", Name, Action, result, string.Join(" ", m_attributes)));
        }
    }
}
