// Stand-in for the host's P&ID styles (Autodesk.ProcessPower.Styles): an asset's style and how lines join it.
using System;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.Styles
{
    /// <summary>How lines join a symbol: None means lines are never joined to it.</summary>
    public enum JoinType { None = 0, Endline = 1, Inline = 2 }

    public class AssetStyle : DBObject
    {
        public string Name { get; set; } = "";
        public JoinType JoinType { get; set; } = JoinType.Endline;

        protected override void ReadXml(XElement e)
        {
            Name = (string)e.Attribute("Name") ?? "";
            JoinType = (JoinType)Enum.Parse(typeof(JoinType), (string)e.Attribute("JoinType") ?? "Endline");
        }

        protected override void WriteXml(XElement e)
        {
            e.SetAttributeValue("Name", Name);
            e.SetAttributeValue("JoinType", JoinType.ToString());
        }
    }
}
