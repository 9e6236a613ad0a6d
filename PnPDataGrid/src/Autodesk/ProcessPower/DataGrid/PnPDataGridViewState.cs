/*
 * Captures and restores the view state of a grid and keeps per-project state for it.
 * PnPDataGridViewStatus records a grid's row filter, sort column, sort order and each column's
 * visibility, frozen flag and width with SaveGridStatus, and LoadGridStatus writes those values
 * back to a grid later. DataGridViewProjectPartState keeps one set of state per project and part
 * name: lazily created hashtables keyed by a mode id, a flag per node recording whether its column
 * order changed, and a column-order object. That object is loaded from an XML file under the
 * host's roamable folder on first request and written back by SerializeColumnOrder.
 * ExportViewColumnDsc pairs an export column's public name with its bound column name, its
 * read-only flag and, optionally, the PnPColumn behind it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.DataGrid
{
    /// <summary>
    /// Snapshot of one grid's state under a name. Call SaveGridStatus to fill it before
    /// LoadGridStatus, otherwise there is no column layout to restore and the filter written back
    /// is null.
    /// </summary>
    class PnPDataGridViewStatus
    {
        /// <summary>
        /// Maps a column name to its PnPDataGridViewColumnStatus. SaveGridStatus clears and
        /// rebuilds it, and LoadGridStatus only reads it.
        /// </summary>
        private Hashtable m_columnStatus = new Hashtable();
        /// <summary>
        /// Cells changed by an import that is still in progress; HasImportedCellsInProgress is true
        /// only while this is non-null and non-empty.
        /// </summary>
        private Hashtable m_changeCells = new System.Collections.Hashtable();
        private string m_assetName;
        private string m_filter;          
        private string m_sortedColumnName;
        private SortOrder m_sortOrder;
		private bool m_hide;
        
        public PnPDataGridViewStatus(string assetName)
        {
            m_assetName = assetName;
        }
        
		public bool Hide
		{
			get
			{
				return m_hide;
			}
			set
			{
				m_hide = value;	
			}
		}

        public string Name
        {
            get
            {
                return m_assetName;
            }
            set
            {
                m_assetName = value;
            }
        }

        public string Filter
        {
            get
            {
                return m_filter;
            }
            set
            {
                m_filter = value;
            }
        }

        public string SortedColumnName
        {
            get
            {
                return m_sortedColumnName;
            }
            set
            {
                m_sortedColumnName = value;
            }
        }

        public SortOrder SortOrder
        {
            get
            {
                return m_sortOrder;
            }
            set
            {
                m_sortOrder = value;
            }
        }

        public Hashtable ImportChangeCells
        {
            get
            {
                return m_changeCells;
            }
            set
            {
                m_changeCells = value;
            }
        }

        public bool HasImportedCellsInProgress
        {
            get
            {
                return m_changeCells != null && m_changeCells.Count > 0;
            }
        }

        /// <summary>
        /// The filter is read only when the data source is a PnPDataView; any other source stores
        /// an empty filter. Any exception ends the capture silently, so fields already assigned
        /// keep their new values.
        /// </summary>
        public void SaveGridStatus(DataGridView dataGridView)
        {
            try
            {
                IBindingListView pnpview = null;
                object dataSource = dataGridView.DataSource;
                if (dataSource is PnPDataView)
                {
                    pnpview = dataSource as PnPDataView;
                }

                if (pnpview != null)
                {
                    Filter = pnpview.Filter;
                }
                else
                {
                    Filter = string.Empty;
                }

                if (dataGridView.SortedColumn != null)
                {
                    SortedColumnName = dataGridView.SortedColumn.Name;
                }
                else
                {
                    SortedColumnName = string.Empty;
                }

                SortOrder = dataGridView.SortOrder;

                // Cleared first so that columns removed from the grid since the last save do not
                // come back on load. Hashtable.Add throws on a repeated column name, and the catch
                // below then ends the loop early.
                m_columnStatus.Clear();

                for (int i = 0; i < dataGridView.Columns.Count; i++)
                {
                    PnPDataGridViewColumnStatus cstate = new PnPDataGridViewColumnStatus(dataGridView.Columns[i].Name);
                    cstate.Visible = dataGridView.Columns[i].Visible;
                    cstate.Frozen = dataGridView.Columns[i].Frozen;
                    cstate.Width = dataGridView.Columns[i].Width;
                    m_columnStatus.Add(dataGridView.Columns[i].Name, cstate);
                }
            }
            catch(Exception)
            {
            }        
        }

        /// <summary>
        /// Returns without changing anything unless the data source is a PnPDataView. In that case
        /// the sort and the column layout are not restored either.
        /// </summary>
        public void LoadGridStatus(DataGridView dataGridView)
        {
            try
            {
                IBindingListView pnpview = null;
                object dataSource = dataGridView.DataSource;
                if (dataSource is PnPDataView)
                {
                    pnpview = dataSource as PnPDataView;
                }

                if (pnpview == null)
                {
                    return;
                }

                pnpview.Filter = Filter;

                // The grid is sorted only when a saved column name exists and that column is still
                // in the grid. SortOrder.None matches neither branch, so the grid's current order
                // stays as it is.
                if (SortedColumnName != null && SortedColumnName != string.Empty && dataGridView.Columns[SortedColumnName] != null)
                {
                    if (SortOrder == SortOrder.Ascending)
                    {
                        dataGridView.Sort(dataGridView.Columns[SortedColumnName], ListSortDirection.Ascending);
                    }
                    else if (SortOrder == SortOrder.Descending)
                    {
                        dataGridView.Sort(dataGridView.Columns[SortedColumnName], ListSortDirection.Descending);
                    }
                }

                for (int i = 0; i < dataGridView.Columns.Count; i++)
                {
                    // The Hashtable indexer returns null for an unknown key, so columns added
                    // after the snapshot keep their current settings.
                    PnPDataGridViewColumnStatus cstate = m_columnStatus[dataGridView.Columns[i].Name] as PnPDataGridViewColumnStatus;
                    if (cstate != null)
                    {
                        dataGridView.Columns[i].Visible = cstate.Visible;
                        dataGridView.Columns[i].Frozen = cstate.Frozen;
                        dataGridView.Columns[i].Width = cstate.Width;
 
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Per project and part container for grid state. Its name pair also makes up the file name of
    /// the persisted column order.
    /// </summary>
    internal class DataGridViewProjectPartState
    {
        private string m_projectname;
        private string m_partname;
        /// <summary>
        /// Maps a node name to a boxed bool. A missing entry reads as false.
        /// </summary>
        private Hashtable m_changeNodes;
        private PnPDataGridColumnPersist m_ColumnPersist;
        /// <summary>
        /// One hashtable per mode id, created on first request by GetDataViewState.
        /// </summary>
        private Dictionary<string, Hashtable> m_pnpViewStatus;
        private Dictionary<string, Hashtable> m_userHiddenColumns;

        public DataGridViewProjectPartState(string projectname, string partname)
        {
            m_changeNodes = new Hashtable();
            m_ColumnPersist = null;
            m_projectname = projectname;
            m_partname = partname;
            m_pnpViewStatus = new Dictionary<string, Hashtable>();
            m_userHiddenColumns = new Dictionary<string, Hashtable>();
        }

        public string ProjectName
        {
            get
            {
                return m_projectname;
            }
        }

        public string PartName
        {
            get
            {
                return m_partname;
            }
        }

        /// <summary>
        /// Every call with the same mode id returns the same Hashtable instance. Callers mutate it
        /// in place and so share its state.
        /// </summary>
        public Hashtable GetDataViewState(string modeId)
        {
            if (!m_pnpViewStatus.ContainsKey(modeId))
            {
                m_pnpViewStatus.Add(modeId, new Hashtable());
            }

            return m_pnpViewStatus[modeId];
        }

        public Hashtable GetHiddenColumnsState(string modeId)
        {
            if (!m_userHiddenColumns.ContainsKey(modeId))
            {
                m_userHiddenColumns.Add(modeId, new Hashtable());
            }

            return m_userHiddenColumns[modeId];
        }

        /// <summary>
        /// The first call loads from disk. After that the result is never null, because
        /// DeserializeColumnOrder falls back to an empty object.
        /// </summary>
        public PnPDataGridColumnPersist GetUserColumnOrder()
        {
            if (m_ColumnPersist == null)
            {
                DeserializeColumnOrder();
            }

            return m_ColumnPersist;
        }


        public bool GetColumnOrderChangedStatus(string nodename)
        {
            if (nodename == null)
            {
                return false;
            }

            bool changed = m_changeNodes.Contains(nodename) && (bool)m_changeNodes[nodename];
            
            return changed;
        }

        /// <summary>
        /// Adds the node on its first use and overwrites the stored flag after that. A null name is
        /// ignored, matching the getter.
        /// </summary>
        public void SetColumnOrderChangedStatus(string nodename, bool status)
        {
            if (nodename == null)
            {
                return;
            }

            if (m_changeNodes.Contains(nodename))
            {
                m_changeNodes[nodename] = status;
            }
            else
            {
                m_changeNodes.Add(nodename, status); 
            }
        }

        /// <summary>
        /// A missing or unreadable file is swallowed, and a new empty PnPDataGridColumnPersist is
        /// used in its place.
        /// </summary>
        private void DeserializeColumnOrder()
        {
            try
            {
                string filename = GetPersistFileName();
                m_ColumnPersist = PnPDataGridColumnPersist.FromXmlFile(filename);
            }
            catch
            {
            }
            if (m_ColumnPersist == null)
            {
                m_ColumnPersist = new PnPDataGridColumnPersist();
            }
        }

        /// <summary>
        /// Writes nothing if the order was never loaded or created through GetUserColumnOrder. The
        /// target directory is created when it is missing, and errors are swallowed.
        /// </summary>
        public void SerializeColumnOrder()
        {
            try
            {
                if (m_ColumnPersist != null)
                {
                    string fileName = GetPersistFileName();
                    string fileDir = Path.GetDirectoryName(fileName);
                    if (!Directory.Exists(fileDir))
                    {
                        Directory.CreateDirectory(fileDir); //create directory
                    }
                    m_ColumnPersist.ToXmlFile(fileName);
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// The name is built as root + "Support\PnPProjects\" + project + "." + part + ".dms". For
        /// example, project "P" and part "Q" give "...Support\PnPProjects\P.Q.dms". The format adds
        /// no separator after the root, and the result is empty when there is no current host
        /// service.
        /// </summary>
        private string GetPersistFileName()
        {
            string fileName = string.Empty;
            if (HostApplicationServices.Current != null)
            {
                fileName = HostApplicationServices.Current.RoamableRootFolder;
                fileName = string.Format("{0}Support\\PnPProjects\\{1}.{2}.dms", fileName, this.ProjectName, this.PartName);                
            }
            return fileName;
        }
    }

    /// <summary>
    /// Descriptor for one exported column. Name is the display or public name, and BoundName is the
    /// underlying column name that saved column orders are matched against.
    /// </summary>
    public class ExportViewColumnDsc
    {
        private string m_publicname;
        private PnPColumn m_col;
        private bool m_bReadOnly;
        private string m_boundname;

        /// <summary>
        /// BoundName comes from col.Name, so col must not be null here.
        /// </summary>
        public ExportViewColumnDsc(string publicname, PnPColumn col, bool bReadOnly)
        {
            m_publicname = publicname;
            m_col = col;
            m_bReadOnly = bReadOnly;
            m_boundname = col.Name;
        }
        /// <summary>
        /// Used when there is no PnPColumn behind the column; Column then returns null.
        /// </summary>
        public ExportViewColumnDsc(string publicname, string boundname, bool bReadOnly)
        {
            m_publicname = publicname;
            m_col = null;
            m_bReadOnly = bReadOnly;
            m_boundname = boundname;
        }

        public string Name
        {
            get
            {
                return m_publicname;
            }
        }
        public string BoundName
        {
            get
            {
                return m_boundname;
            }
        }
        public bool ReadOnly
        {
            get
            {
                return m_bReadOnly;
            }
        }

        public PnPColumn Column
        {
            get
            {
                return m_col;
            }
        }
    }
}
