using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.ProjectManager;

namespace Autodesk.ProcessPower.DataGrid
{
    /// <summary>
    /// The grid control of a data-manager view. The import dialog drives it to write imported cells
    /// into the drawings: it keeps the log, opens and locks each drawing, writes its cells and saves it.
    /// </summary>
    public class PnPDataGridViewControl : UserControl
    {
        private IPnPDataGridControlsHost m_parent;
        private DataGridView m_grid;

        public PnPDataGridViewControl(IPnPDataGridControlsHost parent)
        {
            m_parent = parent;
            m_grid = new DataGridView();
            m_grid.Dock = DockStyle.Fill;
            m_grid.AllowUserToAddRows = false;
            Controls.Add(m_grid);
        }

        public IPnPDataGridControlsHost ParentControl
        {
            get
            {
                return m_parent;
            }
        }

        public DataGridView Grid
        {
            get
            {
                return m_grid;
            }
        }

        /// <summary>
        /// Opens the import log beside the project file ("{project}.import.log"), appended to or
        /// new; returns its name. On failure log is null.
        /// </summary>
        public string CreateLogFile(bool append, out StreamWriter log)
        {
            log = null;
            string fileName = string.Empty;
            try
            {
                Project prj = ParentControl.ProjectPart;
                fileName = Path.ChangeExtension(prj.ProjectXmlFile, null) + ".import.log";
                log = new StreamWriter(fileName, append);
            }
            catch (Exception)
            {
            }
            return fileName;
        }

        public void CloseLogFile(StreamWriter log)
        {
            try
            {
                log.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the drawing of a fingerprint guid (or activates it if it is open), and locks it.
        /// isCurrent tells whether it was the active drawing already. Null when the project has no
        /// such drawing or it cannot be opened.
        /// </summary>
        public DocumentLock OpenLockDoc(string dwgGuid, out bool isCurrent)
        {
            isCurrent = false;
            try
            {
                PnPProjectDrawing dwg = ParentControl.ProjectPart.GetDwgFile(dwgGuid);
                if (dwg == null)
                {
                    return null;
                }

                DocumentCollection docs = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
                Document doc = null;
                foreach (Document d in docs)
                {
                    if (string.Compare(d.Database.FingerprintGuid, dwgGuid, true) == 0)
                    {
                        doc = d;
                        break;
                    }
                }

                isCurrent = doc != null && doc == docs.MdiActiveDocument;
                if (doc == null)
                {
                    doc = docs.Open(dwg.ResolvedFilePath, false);
                }
                docs.MdiActiveDocument = doc;
                return doc.LockDocument();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the imported cells of one drawing to their rows through the data links. Each cell
        /// names a grid column and a row id; dgvIndex gives the grid row of each row id. Tag cells are
        /// written only when handleTags is set. A cell that cannot be written is logged and counted
        /// in skipped. Returns false when nothing can be written (no data links).
        /// </summary>
        public bool AcceptDocCells(List<MapCellKey> cells, bool handleTags, Dictionary<int, int> dgvIndex, StreamWriter log, ref int skipped)
        {
            DataLinksManager dlm = ParentControl.ProjectPart.DataLinksManager;
            if (dlm == null)
            {
                return false;
            }

            foreach (MapCellKey cell in cells)
            {
                string message = null;
                try
                {
                    DataGridViewColumn col = m_grid.Columns[cell.colName];
                    int rowIndex;
                    string propName = col == null ? null : (string.IsNullOrEmpty(col.DataPropertyName) ? col.Name : col.DataPropertyName);
                    if (col == null || !dgvIndex.TryGetValue(cell.id, out rowIndex))
                    {
                        message = string.Format("{0} {1}: not in the grid", cell.id, cell.colName);
                    }
                    else if (!handleTags && string.Compare(propName, "Tag", true) == 0)
                    {
                        message = string.Format("{0} {1}: tag not imported", cell.id, propName);
                    }
                    else
                    {
                        object value = m_grid[col.Index, rowIndex].Value;
                        dlm.SetProperties(cell.id, new StringCollection { propName },
                            new StringCollection { value == null || value == DBNull.Value ? string.Empty : value.ToString() });
                        if (log != null)
                        {
                            log.WriteLine("    {0} {1} = {2}", cell.id, propName, value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    message = string.Format("{0} {1}: {2}", cell.id, cell.colName, ex.Message);
                }

                if (message != null)
                {
                    skipped++;
                    if (log != null)
                    {
                        log.WriteLine("    " + message);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Saves and closes a drawing the import opened, and saves the project database the cells
        /// were written to.
        /// </summary>
        public void CloseAndSaveDoc(Document doc)
        {
            if (doc == null)
            {
                return;
            }

            doc.CloseAndSave(doc.Name);
            DataLinksManager dlm = ParentControl.ProjectPart.DataLinksManager;
            if (dlm != null)
            {
                dlm.GetPnPDatabase().Save();
            }
        }
    }
}
