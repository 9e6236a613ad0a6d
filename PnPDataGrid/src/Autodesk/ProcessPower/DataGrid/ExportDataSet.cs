using System;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.DataGrid
{
    /// <summary>
    /// What one export sheet is made of: its name, the class whose column order applies, and the
    /// data view to read. Each read of DataView makes a fresh view, since an export disposes the one
    /// it read.
    /// </summary>
    public class ExportDataSet
    {
        private string m_sheetName;
        private string m_objectName;
        private Func<PnPDataView> m_createView;

        public ExportDataSet(string sheetName, string objectName, Func<PnPDataView> createView)
        {
            m_sheetName = sheetName;
            m_objectName = objectName;
            m_createView = createView;
        }

        public string SheetName
        {
            get
            {
                return m_sheetName;
            }
        }

        public string ObjectName
        {
            get
            {
                return m_objectName;
            }
        }

        public PnPDataView DataView
        {
            get
            {
                return m_createView == null ? null : m_createView();
            }
        }
    }

    /// <summary>
    /// An imported cell: the grid column and the row id it belongs to.
    /// </summary>
    public struct MapCellKey
    {
        public string colName;
        public int id;
    }
}
