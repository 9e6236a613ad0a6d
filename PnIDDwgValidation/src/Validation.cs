/*
 * Sets up the process-wide validation state and records which rules are to run on which drawings.
 * DrawingRuleSet keeps a set of (target guid, rule guid) pairs plus the distinct rule guids in
 * first-seen order. ValidationSingleton is created lazily on the first read of Manager,
 * ErrorHistory or RuleSet. Its constructor registers the shared Rules instances with the
 * validation manager, fills the default enabled list and the two rule groups, and then hands the
 * configured manager to a native interop library if that library can be found.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime;
using System.Runtime.InteropServices;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PnPDataLinks;
using Autodesk.ProcessPower.PnPDataObjects;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Validation;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    /// Pairs are compared by value: KeyValuePair equality compares both strings ordinally, so guids
    /// that differ only in letter case count as different entries.
    /// </summary>
    public sealed class DrawingRuleSet
    {
        public DrawingRuleSet()
        {
            m_items = new HashSet<KeyValuePair<string, string>>();
            m_ruleGuids = new StringCollection();
        }

        /// <summary>
        /// Returns the live collection, not a copy; adding to it directly leaves the pair set
        /// unchanged.
        /// </summary>
        public StringCollection RuleGuids
        {
            get
            {
                return m_ruleGuids;
            }
        }

        /// <summary>
        /// The set absorbs duplicate pairs, and a rule guid joins RuleGuids only the first time it
        /// is seen, so RuleGuids holds each rule once however many drawings use it.
        /// </summary>
        public void Add(string targetGuid, string ruleGuid)
        {
            m_items.Add(new KeyValuePair<string, string>(targetGuid, ruleGuid));

            if (!m_ruleGuids.Contains(ruleGuid))
                m_ruleGuids.Add(ruleGuid);
        }

        /// <summary>
        /// Adds the cross product of both lists: 2 drawings and 3 rules give 6 pairs and 3 rule
        /// guids. An empty list on either side adds nothing, and a null list throws from the
        /// foreach.
        /// </summary>
        public void AddDrawingRulePairs(
            StringCollection drawingGuids, StringCollection ruleGuids
        )
        {
            foreach (string drawingGuid in drawingGuids)
            foreach (string drawingRuleGuid in ruleGuids)
                if (!Contains(drawingGuid, drawingRuleGuid))
                    Add(drawingGuid, drawingRuleGuid);
        }

        public void Clear()
        {
            m_items.Clear();
            m_ruleGuids.Clear();
        }

        public bool Contains(string targetGuid, string ruleGuid)
        {
            return m_items.Contains(
                new KeyValuePair<string, string>(targetGuid, ruleGuid)
            );
        }

        private HashSet<KeyValuePair<string, string>> m_items;
        private StringCollection m_ruleGuids;
    }

    /// <summary>
    /// Static singleton class that initializes structures needed for validation.
    /// </summary>
    public sealed class ValidationSingleton
    {
        #region Public members

        /// <summary>
        /// Access the singleton validation manager object.
        /// </summary>
        public static AcPpValidationManager Manager
        {
            get
            {
                return Nested.instance.m_manager;
            }
        }

        #endregion

        #region Private and internal members

        internal static ValidationErrorHistory ErrorHistory
        {
            get
            {
                return Nested.instance.m_veh;
            }
        }

        internal static DrawingRuleSet RuleSet
        {
            get
            {
                return Nested.instance.m_ruleSet;
            }
        }

        /// <summary>
        /// The explicit static constructor stops the CLR from running this type's initializer
        /// early. The singleton, and with it all manager setup and native registration, is
        /// therefore built only when one of the three properties is first read, and only once.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
            }

            internal static readonly ValidationSingleton instance =
                new ValidationSingleton();
        }

        // Register the class that will expose our validation features to
        // P&ID FM Mgd and P&ID FM.  Our
        // ValidationManager and child objects (Rules, Groups, etc) end up being
        // the reference class instances passed back to the external applications
        // that are our clients.

        [DllImport("PnP3dInterop.dll")]
        private static extern void PnP3dInteropValidationManagerRegisterCallback(
            IntPtr manager
        );

        /// <summary>
        /// Rules are registered first, then enabled, then grouped. RegisterClients runs last, so
        /// the manager handed to the native library already holds all of that setup.
        /// </summary>
        private ValidationSingleton()
        {
            m_manager = AcPpValidationManager.Instance;
            m_ruleSet = new DrawingRuleSet();
            m_veh = new ValidationErrorHistory(m_manager);

            AcPpValidationGuidCollection<AcPpValidationRule>
            rules = m_manager.Rules;

            // Fifteen rule instances are registered here; SizeSpecMatch and AcadPrimitives end up
            // in no group.
            rules.Add(Rules.LinesTerminated);
            rules.Add(Rules.SizeSpecMatch);
            rules.Add(Rules.SizeMismatch);
            rules.Add(Rules.SpecMismatch);
            rules.Add(Rules.AcadPrimitives);
            rules.Add(Rules.AcadAllEntities);
            rules.Add(Rules.AcadLines);
            rules.Add(Rules.AcadPolylines);
            rules.Add(Rules.AcadCircles);
            rules.Add(Rules.AcadAnnotations);
            rules.Add(Rules.AcadBlocks);
            rules.Add(Rules.OffPageResolved);
            rules.Add(Rules.ValidFlowDirection);
            rules.Add(Rules.AssetsFullyConnected);
            rules.Add(Rules.ValidAnnotations);

            // Twelve rules are on by default; AcadAllEntities, AcadPrimitives and SizeSpecMatch
            // are registered but start disabled.
            StringCollection rlist = m_manager.Settings.EnabledRuleGuids;

            rlist.Add(Rules.AcadAnnotations.Guid);
            rlist.Add(Rules.AcadBlocks.Guid);
            rlist.Add(Rules.AcadCircles.Guid);
            rlist.Add(Rules.AcadLines.Guid);
            rlist.Add(Rules.AcadPolylines.Guid);
            rlist.Add(Rules.AssetsFullyConnected.Guid);
            rlist.Add(Rules.LinesTerminated.Guid);
            rlist.Add(Rules.OffPageResolved.Guid);
            rlist.Add(Rules.SizeMismatch.Guid);
            rlist.Add(Rules.SpecMismatch.Guid);
            rlist.Add(Rules.ValidAnnotations.Guid);
            rlist.Add(Rules.ValidFlowDirection.Guid);

            AcPpValidationGuidCollection<AcPpValidationRuleGroup>
            groups = m_manager.Settings.RuleGroups;

            AcPpValidationRuleGroup group;
            // The same variable is reused for each group, and a group's guids are filled before
            // the group is added to the settings. This group takes seven rules.
            group = RuleGroups.PnIDObjects;
                group.RuleGuids.Add(Rules.SizeMismatch.Guid);
                group.RuleGuids.Add(Rules.SpecMismatch.Guid);
                group.RuleGuids.Add(Rules.LinesTerminated.Guid);
                group.RuleGuids.Add(Rules.AssetsFullyConnected.Guid);
                group.RuleGuids.Add(Rules.ValidFlowDirection.Guid);
                group.RuleGuids.Add(Rules.ValidAnnotations.Guid);
                group.RuleGuids.Add(Rules.OffPageResolved.Guid);
                groups.Add(group);
            // This group takes six rules, and no rule appears in both groups.
            group = RuleGroups.BaseAutoCADObjects;
                group.RuleGuids.Add(Rules.AcadAllEntities.Guid);
                group.RuleGuids.Add(Rules.AcadLines.Guid);
                group.RuleGuids.Add(Rules.AcadPolylines.Guid);
                group.RuleGuids.Add(Rules.AcadCircles.Guid);
                group.RuleGuids.Add(Rules.AcadAnnotations.Guid);
                group.RuleGuids.Add(Rules.AcadBlocks.Guid);
                groups.Add(group);

            RegisterClients(m_manager);
        }

        /// <summary>
        /// Register our class that exports P&ID Validation features.
        /// </summary>
        private void RegisterClients(AcPpValidationManager manager)
        {
            // Before we load up the full suite of features in the
            // Validation dll (point at 3dInterop), we should check
            // to see whether PnP3dInterop is in fact present.

            string path = String.Empty;
            // If the lookup throws an AutoCAD runtime exception, the exception is swallowed, path
            // stays empty and registration is skipped.
            try
            {
                path = HostApplicationServices.Current.FindFile(
                    "PnP3dInterop.dll", null, FindFileHint.Default
                );
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }

            if (path.Length > 0)
            {
                // A normal GCHandle turns the managed manager into an IntPtr the native side can
                // receive. The pointer stays valid only until the handle is freed right after the
                // callback returns, so the native code must resolve it during the call.
                GCHandle handle = GCHandle.Alloc(manager);
                IntPtr ptr = GCHandle.ToIntPtr(handle);
                try
                {
                    // Any failure in the native call is ignored, so it never prevents the
                    // singleton from being created.
                    PnP3dInteropValidationManagerRegisterCallback(ptr);
                }
                catch (System.Exception)
                {
                    // Skip
                }

                handle.Free();
            }
        }

        private AcPpValidationManager m_manager;
        private DrawingRuleSet m_ruleSet;
        private ValidationErrorHistory m_veh;

        #endregion
    }
}
