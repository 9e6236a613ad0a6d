/*
 * Reads and writes the user's column orders as a three-level XML tree and gives case-insensitive
 * lookups into it. FromXmlFile walks the View, Node and Column elements in document order and
 * builds one DataGridPersistView, DataGridPersistNode or DataGridPersistColumn for each, so list
 * order is the saved column order. ToXmlFile writes the same shape back from the in-memory lists.
 * Callers change a layout by editing the Views, Nodes and ColumnsArray lists directly, then
 * saving. PnPDataGridViewColumnStatus stands apart: it holds a column's visibility, freezing and
 * width, and ToXmlFile does not write it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.ProcessPower.DataGrid
{
    /// <summary>
    /// The user's column orders, kept in an XML file:
    /// &lt;PnPDataGridColumnPersist&gt;&lt;View Name="mode"&gt;&lt;Node Name="class"&gt;&lt;Column Name=".."/&gt;..
    /// One view per mode id, one node per class, its columns in order.
    /// </summary>
    public class PnPDataGridColumnPersist
    {
        /// <summary>
        /// Views are kept in load order, and views with the same name are all kept, though the
        /// indexer only finds the first of them.
        /// </summary>
        private List<DataGridPersistView> m_views = new List<DataGridPersistView>();

        public List<DataGridPersistView> Views
        {
            get
            {
                return m_views;
            }
        }

        /// <summary>
        /// The view of a mode id, or null.
        /// </summary>
        public DataGridPersistView this[string viewName]
        {
            get
            {
                // Passing true to string.Compare ignores case, so "default" finds a view named
                // "Default". When two views share a name, the one earliest in the list wins.
                return m_views.FirstOrDefault(v => string.Compare(v.Name, viewName, true) == 0);
            }
        }

        public static PnPDataGridColumnPersist FromXmlFile(string fileName)
        {
            PnPDataGridColumnPersist persist = new PnPDataGridColumnPersist();
            // Only the root's direct View children are read, and the root's own name is not
            // checked. A missing Name attribute casts to a null name rather than throwing.
            foreach (XElement ve in XDocument.Load(fileName).Root.Elements("View"))
            {
                DataGridPersistView view = new DataGridPersistView((string)ve.Attribute("Name"));
                foreach (XElement ne in ve.Elements("Node"))
                {
                    DataGridPersistNode node = new DataGridPersistNode((string)ne.Attribute("Name"));
                    foreach (XElement ce in ne.Elements("Column"))
                    {
                        // Columns are appended in the order the file lists them, and that order is
                        // what a grid later shows.
                        node.ColumnsArray.Add(new DataGridPersistColumn((string)ce.Attribute("Name")));
                    }
                    view.Nodes.Add(node);
                }
                persist.Views.Add(view);
            }
            return persist;
        }

        public void ToXmlFile(string fileName)
        {
            // The ArrayList can hold any object, so OfType keeps only the DataGridPersistColumn
            // items and skips the rest. The whole tree is built before Save runs, and Save
            // replaces any existing file.
            new XDocument(new XElement("PnPDataGridColumnPersist", m_views.Select(v => new XElement("View", new XAttribute("Name", v.Name),
                v.Nodes.Select(n => new XElement("Node", new XAttribute("Name", n.Name),
                    n.ColumnsArray.OfType<DataGridPersistColumn>().Select(c => new XElement("Column", new XAttribute("Name", c.ColumnName)))))))))
                .Save(fileName);
        }
    }

    /// <summary>
    /// The column orders of one mode, by class name.
    /// </summary>
    public class DataGridPersistView
    {
        private string m_name;
        private List<DataGridPersistNode> m_nodes = new List<DataGridPersistNode>();

        public DataGridPersistView(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public List<DataGridPersistNode> Nodes
        {
            get
            {
                return m_nodes;
            }
        }

        /// <summary>
        /// The node of a class, or null.
        /// </summary>
        public DataGridPersistNode this[string className]
        {
            get
            {
                // This lookup is case-insensitive in the same way as the view indexer, and the
                // first node with a matching class name wins.
                return m_nodes.FirstOrDefault(n => string.Compare(n.Name, className, true) == 0);
            }
        }
    }

    /// <summary>
    /// One class's columns, in order.
    /// </summary>
    public class DataGridPersistNode
    {
        private string m_name;
        /// <summary>
        /// The list is untyped. FromXmlFile and AcPpDataGrid.GetDefaultOrderNode fill it only with
        /// DataGridPersistColumn objects.
        /// </summary>
        private ArrayList m_columns = new ArrayList();

        public DataGridPersistNode(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// DataGridPersistColumn items.
        /// </summary>
        public ArrayList ColumnsArray
        {
            get
            {
                return m_columns;
            }
        }
    }

    /// <summary>
    /// A column by its bound (class property) name.
    /// </summary>
    public class DataGridPersistColumn
    {
        private string m_columnName;

        public DataGridPersistColumn(string columnName)
        {
            m_columnName = columnName;
        }

        public string ColumnName
        {
            get
            {
                return m_columnName;
            }
        }
    }

    /// <summary>
    /// A grid column's saved layout.
    /// </summary>
    internal class PnPDataGridViewColumnStatus
    {
        private string m_name;

        public PnPDataGridViewColumnStatus(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// These auto-properties start as false, false and 0 until a caller sets them.
        /// </summary>
        public bool Visible { get; set; }
        public bool Frozen { get; set; }
        public int Width { get; set; }
    }
}
