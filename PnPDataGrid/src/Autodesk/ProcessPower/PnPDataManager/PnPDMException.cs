/*
 * Carries a PnPDMStatus code alongside the usual exception message and inner exception. Every
 * constructor that takes no status sets Failed. The constructors that combine an explicit status
 * with a message are protected, so outside code supplies either a status alone or a message that
 * gets the Failed default.
 */
using System;

namespace Autodesk.ProcessPower.PnPDataManager
{
  public class PnPDMException : Exception
  {
    private PnPDMStatus m_errorCode;
    public PnPDMStatus ErrorCode
    {
      get { return m_errorCode; }
    }
    /// <summary>
    /// Only the status is stored, so Message falls back to the base Exception default text.
    /// </summary>
    public PnPDMException(PnPDMStatus errorCode)
    {
      m_errorCode = errorCode;
    }

    protected PnPDMException(PnPDMStatus errorCode, String msg)
      : base(msg)
    {
      m_errorCode = errorCode;
    }

    protected PnPDMException(PnPDMStatus errorCode, String msg, Exception ex)
      : base(msg, ex)
    {
      m_errorCode = errorCode;
    }

    public PnPDMException()
    {
      m_errorCode = PnPDMStatus.Failed;
    }

    public PnPDMException(String msg)
      : base(msg)
    {
      m_errorCode = PnPDMStatus.Failed;
    }
    public PnPDMException(String msg, Exception ex)
      : base(msg, ex)
    {
      m_errorCode = PnPDMStatus.Failed;
    }
    /// <summary>
    /// Does nothing for OK; any other status throws carrying that code.
    /// </summary>
    public static void ThrowException(PnPDMStatus errorCode)
    {
      if (errorCode != PnPDMStatus.OK)
      {
        throw new PnPDMException(errorCode);
      }
    }
  }
}
