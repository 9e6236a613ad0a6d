/*
 * Receives row-cache and operation events and passes them to the native data-links manager behind
 * m_lman unless they are suppressed. Three counters act as nesting depths for general, caching and
 * row-deleting suppression. Each counter rises with a Stop call and falls with a matching Start
 * call, and never goes below zero. Operation events pass through whatever the counters hold.
 */
using System;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.AutoCAD.DatabaseServices;


namespace ManagedHelpers
{
    partial class AcPpEventAcceptor : IDisposable
    {
        protected unsafe AcPpDataLinksManagerImp* m_lman;
        protected int m_suppressedDepth;
        protected int m_cachingSuppressedDepth;
        protected int m_suppressDeleting;
        /// <summary>
        /// Notifications are forwarded only when both general and caching suppression are at depth
        /// 0; row-deleting ones also need row-deleting suppression at depth 0.
        /// </summary>
        unsafe public void RowCacheStatusChanged(object sender, PnPRowCacheStatusChangedEventArgs e)
        {
            if (m_suppressedDepth == 0 && m_cachingSuppressedDepth == 0 && (m_suppressDeleting == 0 || e.Status < PnPRowCacheStatus.Deleting))
            {
               DataLinksNative.NotifyRowCacheStatusChanged(m_lman, e); 
            }
        }
        /// <summary>
        /// Unlike RowCacheStatusChanged, this ignores row-deleting suppression, so deleting
        /// statuses still get through.
        /// </summary>
        unsafe public void DataLinkRowCacheStatusChanged(object sender, PnPRowCacheStatusChangedEventArgs e)
        {
            if (m_suppressedDepth == 0 && m_cachingSuppressedDepth == 0)
            {
               DataLinksNative.NotifyDataLinkRowCacheStatusChanged(m_lman, e); 
            } 
        }
        unsafe public void OperationOccurred(object sender, PnPOperationOccurredEventArgs e)
        {
           DataLinksNative.NotifyOperationOccurred(m_lman, e); 
        }
        public void StopHandlingEvents()
        {
            // Calls nest: two Stop calls need two Start calls before events flow again.
            ++m_suppressedDepth;
        }
        public void StartHandlingEvents()
        {
            // The zero floor makes an unmatched Start harmless; without it the depth could go
            // negative and later cancel out a Stop.
            if (m_suppressedDepth > 0)
            {
                --m_suppressedDepth;
            }
        }
        /// <summary>
        /// Reports only general suppression; the caching and row-deleting counters are not checked.
        /// </summary>
        public bool HandlingSuppressed()
        {
            if (m_suppressedDepth <= 0)
            {
                return false;
            }
            return true;
        }
        public void StopHandlingRowDeletingEvents()
        {
            ++m_suppressDeleting;
        }
        public void StartHandlingRowDeletingEvents()
        {
            if (m_suppressDeleting > 0)
            {
                --m_suppressDeleting;
            }
        }
        public void StopHandlingCachingEvents()
        {
            ++m_cachingSuppressedDepth;
        }
        public void StartHandlingCachingEvents()
        {
            if (m_cachingSuppressedDepth > 0)
            {
                --m_cachingSuppressedDepth;
            }
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
