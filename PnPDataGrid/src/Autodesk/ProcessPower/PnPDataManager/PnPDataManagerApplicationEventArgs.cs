/*
 * Bundles what a data manager application event reports: the data manager, an operation type and
 * an optional configuration section. The internal constructor sets only the manager and leaves the
 * operation type at its enum default. The section stays null unless the three-argument constructor
 * supplies one.
 */
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.ProcessPower.PnPDataManager
{
  public class PnPDataManagerApplicationEventArgs
  {
    private PnPDMOperationType m_DMOperationType;
    private PnPDataManager m_dm;
    private IConfigurationSection m_confsection;

    public PnPDMOperationType OperationType
    {
      get { return m_DMOperationType; }
    }
    internal PnPDataManagerApplicationEventArgs(PnPDataManager dm)
    {
      m_dm = dm;
      m_confsection = null;
    }
    public PnPDataManagerApplicationEventArgs(PnPDataManager dm, PnPDMOperationType type)
    {
      m_dm = dm;
      m_DMOperationType = type;
      m_confsection = null;
    }
    public PnPDataManagerApplicationEventArgs(PnPDataManager dm, PnPDMOperationType type, IConfigurationSection confsection)
    {
      m_dm = dm;
      m_DMOperationType = type;
      m_confsection = confsection;
    }
    public PnPDataManager DataManager
    {
      get { return m_dm; }
    }

    public IConfigurationSection ConfigurationSection
    {
      get { return m_confsection; }
    }
  }
}
