/*
 * Subscribes an acceptor to the row cache and operation events of the project database behind a
 * native data-links manager, and unsubscribes it in ReleaseNative.
 */
using System;
using Autodesk.ProcessPower.DataObjects;

namespace ManagedHelpers
{
    partial class AcPpEventAcceptor
    {
        private PnPDatabase m_db;

        //Attaches the acceptor to the row and operation events of the manager's project database
        unsafe public AcPpEventAcceptor(AcPpDataLinksManagerImp* lman)
        {
            m_lman = lman;
            // The database is kept so that ReleaseNative detaches from the same instance it
            // attached to.
            m_db = DataLinksNative.GetPnPDatabase(lman);
            m_db.RowCacheStatusChanged += RowCacheStatusChanged;
            m_db.DataLinkRowCacheStatusChanged += DataLinkRowCacheStatusChanged;
            m_db.OperationOccurred += OperationOccurred;
        }

        internal void ReleaseNative()
        {
            // A second release, or a release after an earlier one, does nothing.
            if (m_db == null)
                return;
            m_db.RowCacheStatusChanged -= RowCacheStatusChanged;
            m_db.DataLinkRowCacheStatusChanged -= DataLinkRowCacheStatusChanged;
            m_db.OperationOccurred -= OperationOccurred;
            m_db = null;
        }
    }
}
