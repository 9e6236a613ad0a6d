/*
 * Represents a named collection entry that pairs an assembly file path with a class name. Both are
 * fixed at construction. The parameterless constructor leaves them as empty strings, and the
 * three-argument constructor passes the name to the base collection item.
 */
using System;


using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.ProcessPower.Common;

namespace Autodesk.ProcessPower.PnPDataManager
{
  [Serializable]
  public class DMExtension : PnPCollectionItem
  {
    private string m_assembly;
    private string m_classname;
    public DMExtension() 
    {
      m_assembly = String.Empty;
      m_classname = String.Empty;
    }
    public DMExtension(string name, string assembly, string clsname)
      : base(name)
    {
      m_assembly = assembly;
      m_classname = clsname;
    }
    public string AssemblyFile
    {
      get { return m_assembly; }
    }
    public string ClassName
    {
      get { return m_classname; }
    }

  }
}
