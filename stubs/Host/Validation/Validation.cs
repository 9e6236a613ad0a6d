// Stand-in for the host's validation framework (Autodesk.ProcessPower.Validation): the validation
// manager with its rules, settings (enabled rules, rule groups) and error collection, its events, and
// the run of every registered rule over the drawings a drawing supplier hands it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.Validation
{
    public interface IAcPpValidationGuidItem { string Guid { get; } }

    public interface IAcPpValidationRule : IAcPpValidationGuidItem
    {
        string Name { get; }
        string Description { get; }
    }

    public interface IAcPpDrawingValidationRule : IAcPpValidationRule { void Evaluate(Database dwg); }

    public interface IAcPpProjectValidationRule : IAcPpValidationRule { void Evaluate(IAcPpValidationDrawingManager drawings); }

    public interface IAcPpValidationError : IAcPpValidationGuidItem
    {
        string Name { get; }
        string RuleGuid { get; }
        string GroupRuleGuid { get; }
    }

    public interface IAcPpDrawingValidationError : IAcPpValidationError { string DrawingGuid { get; } }

    /// <summary>Hands the manager the drawings of a run, one at a time.</summary>
    public interface IAcPpValidationDrawingManager
    {
        int Count { get; }
        /// <summary>Opens the drawing (or gives the open one); null if it cannot be had.</summary>
        Database GetDrawing(int index);
        /// <summary>Lets go of a drawing GetDrawing opened.</summary>
        void ReleaseDrawing(int index);
    }

    public static class AcPpValidationGuid
    {
        public static bool EqualStrings(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
    }

    public abstract class AcPpValidationRule : IAcPpValidationRule
    {
        protected AcPpValidationRule(string guid, string name, string description) { Guid = guid; Name = name; Description = description; }
        public string Guid { get; }
        public string Name { get; }
        public string Description { get; }
        /// <summary>The manager whose Rules the rule was added to.</summary>
        public AcPpValidationManager OwnerManager { get; internal set; }
    }

    public class AcPpValidationRuleGroup : IAcPpValidationGuidItem
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public StringCollection RuleGuids { get; } = new StringCollection();
    }

    public class AcPpValidationGuidCollection<T> : IEnumerable<T> where T : IAcPpValidationGuidItem
    {
        private readonly List<T> m_items = new List<T>();
        private readonly AcPpValidationManager m_owner;
        public AcPpValidationGuidCollection() { }
        internal AcPpValidationGuidCollection(AcPpValidationManager owner) { m_owner = owner; }

        /// <summary>Adds an item; a rule becomes owned by the collection's manager.</summary>
        public void Add(T item)
        {
            if (ContainsGuid(item.Guid))
                return;
            m_items.Add(item);
            AcPpValidationRule rule = item as AcPpValidationRule;
            if (rule != null)
                rule.OwnerManager = m_owner;
        }

        public int Count { get { return m_items.Count; } }
        public T this[string guid] { get { return m_items.FirstOrDefault(i => AcPpValidationGuid.EqualStrings(i.Guid, guid)); } }
        public T this[int index] { get { return m_items[index]; } }
        public bool ContainsGuid(string guid) { return m_items.Any(i => AcPpValidationGuid.EqualStrings(i.Guid, guid)); }
        public IEnumerator<T> GetEnumerator() { return m_items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class AcPpValidationSettings
    {
        internal AcPpValidationSettings(AcPpValidationManager owner) { RuleGroups = new AcPpValidationGuidCollection<AcPpValidationRuleGroup>(owner); }
        public StringCollection EnabledRuleGuids { get; } = new StringCollection();
        public AcPpValidationGuidCollection<AcPpValidationRuleGroup> RuleGroups { get; }
    }

    /// <summary>A list of errors, looked up by error guid; one error may sit in several collections.</summary>
    public class AcPpValidationErrorCollection : ICollection<IAcPpValidationError>
    {
        private readonly List<IAcPpValidationError> m_items = new List<IAcPpValidationError>();

        internal event EventHandler<AcPpValidationManagerErrorEventArgs> Changed;

        public int Count { get { return m_items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public IAcPpValidationError this[int index] { get { return m_items[index]; } }
        public IAcPpValidationError this[string guid] { get { return m_items.FirstOrDefault(e => AcPpValidationGuid.EqualStrings(e.Guid, guid)); } }

        public void Add(IAcPpValidationError error) { m_items.Add(error); OnChanged(error); }
        public void Clear() { m_items.Clear(); OnChanged(null); }
        public bool Contains(IAcPpValidationError error) { return m_items.Contains(error); }
        public void CopyTo(IAcPpValidationError[] array, int index) { m_items.CopyTo(array, index); }
        public bool Remove(IAcPpValidationError error) { bool r = m_items.Remove(error); if (r) OnChanged(error); return r; }

        public bool TryGetGuid(string guid, out IAcPpValidationError error)
        {
            error = this[guid];
            return error != null;
        }

        public bool RemoveGuid(string guid)
        {
            IAcPpValidationError e = this[guid];
            return e != null && Remove(e);
        }

        /// <summary>The distinct drawing guids of the drawing errors, in order of first appearance.</summary>
        public StringCollection DrawingGuids
        {
            get
            {
                StringCollection guids = new StringCollection();
                foreach (IAcPpDrawingValidationError e in m_items.OfType<IAcPpDrawingValidationError>())
                    if (!guids.Cast<string>().Any(g => AcPpValidationGuid.EqualStrings(g, e.DrawingGuid)))
                        guids.Add(e.DrawingGuid);
                return guids;
            }
        }

        /// <summary>A new collection holding this one's errors of the drawing.</summary>
        public AcPpValidationErrorCollection GetDrawingErrors(string drawingGuid)
        {
            AcPpValidationErrorCollection c = new AcPpValidationErrorCollection();
            foreach (IAcPpDrawingValidationError e in m_items.OfType<IAcPpDrawingValidationError>())
                if (AcPpValidationGuid.EqualStrings(e.DrawingGuid, drawingGuid))
                    c.m_items.Add(e);
            return c;
        }

        public IEnumerator<IAcPpValidationError> GetEnumerator() { return m_items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private void OnChanged(IAcPpValidationError error) { Changed?.Invoke(this, new AcPpValidationManagerErrorEventArgs(null, error)); }
    }

    public class AcPpValidationManagerProjectEventArgs : EventArgs
    {
        public AcPpValidationManagerProjectEventArgs(IAcPpValidationDrawingManager drawings) { Drawings = drawings; }
        public IAcPpValidationDrawingManager Drawings { get; }
    }

    public class AcPpValidationManagerDrawingEventArgs : EventArgs
    {
        public AcPpValidationManagerDrawingEventArgs(Database drawing) { Drawing = drawing; }
        public Database Drawing { get; }
    }

    public class AcPpValidationManagerDrawingRuleEventArgs : AcPpValidationManagerDrawingEventArgs
    {
        public AcPpValidationManagerDrawingRuleEventArgs(Database drawing, IAcPpDrawingValidationRule rule) : base(drawing) { DrawingRule = rule; }
        public IAcPpDrawingValidationRule DrawingRule { get; }
    }

    public class AcPpValidationManagerDrawingRuleItemEventArgs : AcPpValidationManagerDrawingRuleEventArgs
    {
        public AcPpValidationManagerDrawingRuleItemEventArgs(Database drawing, IAcPpDrawingValidationRule rule, string text) : base(drawing, rule) { Text = text ?? string.Empty; }
        public string Text { get; }
    }

    public class AcPpValidationManagerErrorEventArgs : EventArgs
    {
        public AcPpValidationManagerErrorEventArgs(AcPpValidationManager manager, IAcPpValidationError error) { Manager = manager; Error = error; }
        public AcPpValidationManager Manager { get; }
        public IAcPpValidationError Error { get; }
    }

    public class AcPpValidationManager
    {
        private static readonly AcPpValidationManager s_instance = new AcPpValidationManager();

        private AcPpValidationManager()
        {
            Rules = new AcPpValidationGuidCollection<AcPpValidationRule>(this);
            Settings = new AcPpValidationSettings(this);
            Errors = new AcPpValidationErrorCollection();
            Errors.Changed += (s, e) => ErrorChanged?.Invoke(this, new AcPpValidationManagerErrorEventArgs(this, e.Error));
        }

        public static AcPpValidationManager Instance { get { return s_instance; } }

        public AcPpValidationGuidCollection<AcPpValidationRule> Rules { get; }
        public AcPpValidationSettings Settings { get; }
        /// <summary>The errors found; the same collection for the manager's whole life.</summary>
        public AcPpValidationErrorCollection Errors { get; }

        public event EventHandler<AcPpValidationManagerProjectEventArgs> BeginValidation;
        public event EventHandler<AcPpValidationManagerProjectEventArgs> EndValidation;
        public event EventHandler<AcPpValidationManagerDrawingEventArgs> BeginDrawing;
        public event EventHandler<AcPpValidationManagerDrawingEventArgs> EndDrawing;
        public event EventHandler<AcPpValidationManagerDrawingRuleEventArgs> BeginDrawingRule;
        public event EventHandler<AcPpValidationManagerDrawingRuleEventArgs> EndDrawingRule;
        public event EventHandler<AcPpValidationManagerDrawingRuleItemEventArgs> DrawingRuleItem;
        public event EventHandler<AcPpValidationManagerErrorEventArgs> ErrorChanged;

        /// <summary>A rule reports what it is checking now.</summary>
        public void DrawingRuleItemNotify(Database drawing, IAcPpDrawingValidationRule rule, string text)
        {
            DrawingRuleItem?.Invoke(this, new AcPpValidationManagerDrawingRuleItemEventArgs(drawing, rule, text));
        }

        /// <summary>
        /// Runs every registered drawing rule on each drawing, then (if asked) every project rule. An
        /// exception from a rule or a handler ends the run; EndValidation is raised in any case.
        /// </summary>
        public void Validate(IAcPpValidationDrawingManager drawings, bool evaluateProjectRules)
        {
            AcPpValidationManagerProjectEventArgs pe = new AcPpValidationManagerProjectEventArgs(drawings);
            BeginValidation?.Invoke(this, pe);
            try
            {
                for (int i = 0; i < drawings.Count; i++)
                {
                    Database db = drawings.GetDrawing(i);
                    if (db == null)
                        continue;
                    try
                    {
                        BeginDrawing?.Invoke(this, new AcPpValidationManagerDrawingEventArgs(db));
                        foreach (IAcPpDrawingValidationRule rule in Rules.OfType<IAcPpDrawingValidationRule>().ToList())
                        {
                            BeginDrawingRule?.Invoke(this, new AcPpValidationManagerDrawingRuleEventArgs(db, rule));
                            rule.Evaluate(db);
                            EndDrawingRule?.Invoke(this, new AcPpValidationManagerDrawingRuleEventArgs(db, rule));
                        }
                        EndDrawing?.Invoke(this, new AcPpValidationManagerDrawingEventArgs(db));
                    }
                    finally
                    {
                        drawings.ReleaseDrawing(i);
                    }
                }
                if (evaluateProjectRules)
                    foreach (IAcPpProjectValidationRule rule in Rules.OfType<IAcPpProjectValidationRule>().ToList())
                        rule.Evaluate(drawings);
            }
            finally
            {
                EndValidation?.Invoke(this, pe);
            }
        }
    }
}
