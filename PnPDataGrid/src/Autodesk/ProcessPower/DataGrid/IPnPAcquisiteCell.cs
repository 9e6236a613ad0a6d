using Autodesk.ProcessPower.ProjectManager;

namespace Autodesk.ProcessPower.DataGrid
{
    /// <summary>
    /// Extends DataGridViewCell, used for acquisite previous used filter values
    /// </summary>
    public interface IPnPAcquisiteCell
    {
        /// <summary>
        /// Acquisite a specific cell value
        /// </summary>
        bool IsAquisite { get; set; }

        /// <summary>
        /// Determine if the acquisite mode is on
        /// </summary>
        bool IsAquisiteMode { get; set; }

        /// <summary>
        /// Store the acquisite class name
        /// </summary>
        string ClassName { get; set; }

        /// <summary>
        /// Store the acquisite property name
        /// </summary>
        string PropertyName { get; set; }

        /// <summary>
        /// Settable here, unlike the host's get-only ProjectPart, so each cell holds its own
        /// project reference.
        /// </summary>
        Project ProjectPart { get; set; }
        bool IsBoundColumnReadOnly { get; set; }
    }
}
