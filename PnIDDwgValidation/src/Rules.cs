/*
 * Holds one shared instance of each drawing rule type and hands it out through read-only static
 * properties. The static field initializers build the instances when the type is initialized,
 * before any property returns, so every read of a property yields the same object.
 * ValidationSingleton adds these instances to the validation manager's rule collection and uses
 * their Guid values for the enabled list and the rule groups, so the registered object and the
 * referenced guid come from the same instance.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Windows;

using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PnPCommon;
using Autodesk.ProcessPower.PnPDataLinks;
using Autodesk.ProcessPower.PnPDataObjects;
using Autodesk.ProcessPower.PnPProject;
using Autodesk.ProcessPower.PnPProjectCmds;
using Autodesk.ProcessPower.PnIDProject;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Validation;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    /// Only static members are used, so the class serves as a registry of rule instances.
    /// </summary>
    internal sealed class Rules
    {
        /// <summary>
        /// Static readonly: each field is assigned once during type initialization and never
        /// replaced, so a reference held by the manager stays the instance that every later read
        /// returns. AcadAllEntities is placed in the BaseAutoCADObjects group but is not in the
        /// default enabled list.
        /// </summary>
        private static readonly DrawingRule AcadAllEntitiesStatic =
            new DrawingRuleAcadAllEntities();

        private static readonly DrawingRule AcadAnnotationsStatic =
            new DrawingRuleAcadAnnotations();

        private static readonly DrawingRule AcadBlocksStatic =
            new DrawingRuleAcadBlocks();

        private static readonly DrawingRule AcadCirclesStatic =
            new DrawingRuleAcadCircles();

        private static readonly DrawingRule AcadLinesStatic =
            new DrawingRuleAcadLines();

        private static readonly DrawingRule AcadPolylinesStatic =
            new DrawingRuleAcadPolylines();

        /// <summary>
        /// ValidationSingleton registers this rule with the manager but leaves it out of the
        /// enabled list and out of both rule groups.
        /// </summary>
        private static readonly DrawingRule AcadPrimitivesStatic =
            new DrawingRuleAcadPrimitives();

        private static readonly DrawingRule AssetsFullyConnectedStatic =
            new DrawingRuleAssetsFullyConnected();

        private static readonly DrawingRule FlippedReducersStatic =
            new DrawingRuleFlippedReducers();

        private static readonly DrawingRule LinesTerminatedStatic =
            new DrawingRuleLinesTerminated();

        private static readonly DrawingRule NonReducingReducersStatic =
            new DrawingRuleNonReducingReducers();

        private static readonly DrawingRule OffPageResolvedStatic =
            new DrawingRuleOffPageResolved();

        /// <summary>
        /// SizeMismatch and SpecMismatch are separate instances from SizeSpecMatch;
        /// ValidationSingleton enables and groups the first two but only registers SizeSpecMatch.
        /// </summary>
        private static readonly DrawingRule SizeMismatchStatic =
            new DrawingRuleSizeMismatch();

        /// <summary>
        /// Like AcadPrimitives, this rule is registered but is neither enabled by default nor
        /// placed in a group.
        /// </summary>
        private static readonly DrawingRule SizeSpecMatchStatic =
            new DrawingRuleSizeSpecMatch();

        private static readonly DrawingRule SpecMismatchStatic =
            new DrawingRuleSpecMismatch();

        private static readonly DrawingRule ValidAnnotationsStatic =
            new DrawingRuleValidAnnotations();

        private static readonly DrawingRule ValidFlowDirectionStatic =
            new DrawingRuleValidFlowDirection();

        #region Public members

        /// <summary>
        /// Each property only returns its backing field and creates nothing, so reading the
        /// properties in any order has no side effect beyond type initialization.
        /// </summary>
        public static DrawingRule AcadAllEntities
        {
            get
            {
                return AcadAllEntitiesStatic;
            }
        }

        public static DrawingRule AcadAnnotations
        {
            get
            {
                return AcadAnnotationsStatic;
            }
        }

        /// <summary>
        /// AcadBlocks, like every other Acad-prefixed rule except AcadPrimitives, sits in the
        /// BaseAutoCADObjects group.
        /// </summary>
        public static DrawingRule AcadBlocks
        {
            get
            {
                return AcadBlocksStatic;
            }
        }

        public static DrawingRule AcadCircles
        {
            get
            {
                return AcadCirclesStatic;
            }
        }

        public static DrawingRule AcadLines
        {
            get
            {
                return AcadLinesStatic;
            }
        }

        public static DrawingRule AcadPolylines
        {
            get
            {
                return AcadPolylinesStatic;
            }
        }

        public static DrawingRule AcadPrimitives
        {
            get
            {
                return AcadPrimitivesStatic;
            }
        }

        /// <summary>
        /// AssetsFullyConnected is enabled by default and belongs to the PnIDObjects group.
        /// </summary>
        public static DrawingRule AssetsFullyConnected
        {
            get
            {
                return AssetsFullyConnectedStatic;
            }
        }

        public static DrawingRule FlippedReducers
        {
            get
            {
                return FlippedReducersStatic;
            }
        }

        public static DrawingRule LinesTerminated
        {
            get
            {
                return LinesTerminatedStatic;
            }
        }

        public static DrawingRule NonReducingReducers
        {
            get
            {
                return NonReducingReducersStatic;
            }
        }

        public static DrawingRule OffPageResolved
        {
            get
            {
                return OffPageResolvedStatic;
            }
        }

        public static DrawingRule SizeMismatch
        {
            get
            {
                return SizeMismatchStatic;
            }
        }

        public static DrawingRule SizeSpecMatch
        {
            get
            {
                return SizeSpecMatchStatic;
            }
        }

        public static DrawingRule SpecMismatch
        {
            get
            {
                return SpecMismatchStatic;
            }
        }

        public static DrawingRule ValidAnnotations
        {
            get
            {
                return ValidAnnotationsStatic;
            }
        }

        /// <summary>
        /// ValidFlowDirection is enabled by default and belongs to the PnIDObjects group.
        /// </summary>
        public static DrawingRule ValidFlowDirection
        {
            get
            {
                return ValidFlowDirectionStatic;
            }
        }

        #endregion
    }
}
