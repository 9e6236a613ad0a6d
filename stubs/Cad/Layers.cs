// Stand-in for the CAD host's layers and entity display (Autodesk.AutoCAD.DatabaseServices): layer
// table records kept in the drawing file, an entity's layer id, the locked-layer check when an entity
// is opened for write, and highlighting.
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>A layer: &lt;LayerTableRecord Handle Name IsLocked/&gt; in the drawing file.</summary>
    public class LayerTableRecord : DBObject
    {
        public string Name { get; set; } = "0";
        public bool IsLocked { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsOff { get; set; }

        protected internal override void ReadXml(XElement e)
        {
            Name = (string)e.Attribute("Name") ?? "0";
            IsLocked = (bool?)e.Attribute("IsLocked") ?? false;
            IsFrozen = (bool?)e.Attribute("IsFrozen") ?? false;
            IsOff = (bool?)e.Attribute("IsOff") ?? false;
        }

        protected internal override void WriteXml(XElement e)
        {
            e.SetAttributeValue("Name", Name);
            e.SetAttributeValue("IsLocked", IsLocked);
            e.SetAttributeValue("IsFrozen", IsFrozen);
            e.SetAttributeValue("IsOff", IsOff);
        }
    }

    public partial class Entity
    {
        /// <summary>The record of the entity's layer (a drawing read from its file lists every layer its entities use).</summary>
        public ObjectId LayerId
        {
            get
            {
                LayerTableRecord layer = FindLayer();
                return layer != null ? layer.ObjectId : Database.AddDBObject(new LayerTableRecord { Name = Layer });
            }
        }

        /// <summary>True while the entity is highlighted in its document's view.</summary>
        public bool IsHighlighted { get; private set; }

        public void Highlight() { IsHighlighted = true; }
        public void Unhighlight() { IsHighlighted = false; }

        /// <summary>Marks the entity for redrawing; the stand-in draws nothing, but the entity must be open for write.</summary>
        public void RecordGraphicsModified(bool setModified)
        {
            if (!IsWriteEnabled)
                throw new Exception(ErrorStatus.NotOpenForWrite);
        }

        internal LayerTableRecord FindLayer()
        {
            return Database?.Objects.OfType<LayerTableRecord>().FirstOrDefault(l => string.Equals(l.Name, Layer, System.StringComparison.OrdinalIgnoreCase));
        }
    }

    public partial class Database
    {
        /// <summary>Adds an unlocked record for each layer the drawing's entities use that the file does not list (as layer 0 always is), and the block table.</summary>
        partial void OnLoaded()
        {
            foreach (string name in Objects.OfType<Entity>().Select(e => e.Layer).Distinct(System.StringComparer.OrdinalIgnoreCase).ToList())
                if (!Objects.OfType<LayerTableRecord>().Any(l => string.Equals(l.Name, name, System.StringComparison.OrdinalIgnoreCase)))
                    AddDBObject(new LayerTableRecord { Name = name });
            // Every drawing has its block table and model space: made here, reading them later leaves the drawing unchanged.
            _ = ((BlockTable)FindObject(BlockTableId.Handle))[BlockTableRecord.ModelSpace];
        }

        /// <summary>An entity on a locked layer cannot be opened for write.</summary>
        partial void OnOpening(DBObject o, OpenMode mode)
        {
            if (mode == OpenMode.ForWrite && o is Entity e && e.FindLayer()?.IsLocked == true)
                throw new Exception(ErrorStatus.ObjectIsLocked);
        }
    }
}
