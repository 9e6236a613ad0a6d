/*
 * Checks one P&ID drawing and its linked Plant project data for modelling problems, and reports
 * each problem as a validation error. PnIdValidationEngine caches the drawing database, its plant
 * drawing, the project's DataLinksManager, the running rule and that rule's manager. Each internal
 * check selects rows from the project data or walks model space, and reads geometry in read-only
 * transactions. It ends in ErrorsAdd after GetAlternateDisplayName has set a readable name.
 * Progress text goes to the manager for each item. validateAssetsWithAttachmentPointsConnections
 * fills a blind-flange row list that validateBlindFlange reads, so those two run in that order on
 * one list.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Resources;

// AutoCAD Mgd namespaces
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;

// ProcessPower namespaces
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.Styles;
using Autodesk.ProcessPower.Geometry;
using Autodesk.ProcessPower.InternalUtils.Legacy;
using Autodesk.ProcessPower.Common;

using Autodesk.ProcessPower.Validation;
#endregion

namespace Autodesk.ProcessPower.PnIDDwgValidation {   
   /// <summary>
   /// One engine is bound to one drawing and one rule. The constructor fixes both, so the errors
   /// and progress text from every call go to that rule's manager. Apart from the blind-flange list
   /// the caller passes, the public checks share no state and can run in any order.
   /// </summary>
   internal class PnIdValidationEngine {   
#region private members
      /// <summary>
      /// Holds the DataLinksManager of a loaded owning project, and null otherwise. Every method
      /// reads it through GetDataLinksManager, and most call it without a null test, so the checks
      /// need the owning project to be loaded.
      /// </summary>
      private DataLinksManager    m_dlm         = null;
      private Database            m_oDatabase   = null; 
      /// <summary>
      /// Plant drawing found from the database's FingerprintGuid. Its OwnerProject supplies the
      /// annotation offset distance, and GetAlternateDisplayName uses that project's
      /// DataLinksManager to read the Tag and class properties.
      /// </summary>
      private PnPProjectDrawing   m_ppdwg       = null;
      /// <summary>
      /// The rule under which progress notifications are reported. The manager receives it together
      /// with the database on each DrawingRuleItemNotify.
      /// </summary>
      private IAcPpDrawingValidationRule m_rule = null;
      /// <summary>
      /// Manager that owns the Errors collection ErrorsAdd appends to, and that receives the
      /// progress text for the current database and rule.
      /// </summary>
      private AcPpValidationManager m_vmgr      = null;

      /// <summary>
      /// Relationship names in the project data model. Combined with a given role and a wanted
      /// role, they drive GetRelatedRowIds and GetRelatedAcPpObjectIds. For example,
      /// (R_LineStartAsset, Role_Line, line row, Role_Asset) yields the assets related to that line
      /// through LineStartAsset.
      /// </summary>
      private static string R_LineStartAsset         = "LineStartAsset";
      private static string R_LineEndAsset           = "LineEndAsset";
      private static string R_PipeLineGroup          = "PipeLineGroupRelationship";
      /// <summary>
      /// Role names. Swapping the given and wanted roles reverses a query: validateReducer asks
      /// asset-to-lines and searchForSizeAndSpecMismatches asks line-to-assets over the same two
      /// relationships.
      /// </summary>
      private static string Role_Line                = "Line";
      private static string Role_Asset               = "Asset";
      private static string Role_PipeLineGroup       = "PipeLineGroup";
      private static string Role_PipeLine            = "PipeLine";

      // enum CheckEndAssetSizeMismatch
      private enum CheckEndAssetSizeMismatch
      {
         /// <summary>
         /// Bit flags combined with | and tested with &amp; in GetRelatedEndAssetsForLine. When the
         /// ForAll bit (1) is set, every end asset is kept and the other two bits are not
         /// consulted. A value of 6 keeps only inline assets and inline instruments.
         /// </summary>
         eCheckEndAssetSizeMismatchForAll = 1,
         eCheckEndAssetSizeMismatchForInlineAssets = 2,
         eCheckEndAssetSizeMismatchForInlineInstruments = 4,
      };
#endregion
      #region public methods
      // ------------------------------------------------------
      // PnIdValidationEngine
      //
      public PnIdValidationEngine(Database dwg, IAcPpDrawingValidationRule rule)
      {
         // Code change for PnP. Caching data in engine object
         m_ppdwg = ValidationUtils.GetProjectDrawingFromDrawingGuid(dwg.FingerprintGuid);
         // OwnerProject is read without a null test, so the drawing GUID has to resolve to a plant
         // drawing. The project's load state then decides whether a DataLinksManager is cached.
         Project proj = m_ppdwg.OwnerProject;
         if ((proj != null) && proj.Isloaded()) {
            m_dlm = proj.DataLinksManager;
         } else {
            m_dlm = null;
         }
         
         m_oDatabase = dwg;
         m_rule = rule;
         // The rule is expected to be an AcPpValidationRule. Its OwnerManager is the manager that
         // collects this engine's errors and progress text.
         AcPpValidationRule ar = rule as AcPpValidationRule;
         m_vmgr = ar.OwnerManager;
      }
      // ------------------------------------------------------
      // validateReducer
      //
      internal void validateReducer(bool bCheckWrongFlipped, bool bCheckNoReducing)
      {
         // For each reducer row, compares the reducer's Size and Size2 with the Size of the lines
         // related to it through LineStartAsset and LineEndAsset. It then reports a non-reducing
         // reducer, or a reducing one whose geometry Utils.checkLineReducerConnection judges as
         // joined the wrong way round, each only when its option is on. Any missing link or
         // invalid id skips just that reducer without an error.
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;
         PnPDatabase pnpDb = dlm.GetPnPDatabase();
         // Only reducer rows bound to this drawing's database are returned, so reducers in other
         // drawings of the project are not visited.
         PnPRowIdArray oRowIds = dlm.SelectAcPpRowIds(m_oDatabase, "Reducers");

         foreach(int nReducerRowId in oRowIds) {
            // Get all of the object ids and rowids related to this reducer row.
            PpObjectIdArray oIdArray = dlm.FindAcPpObjectIds(nReducerRowId);
            // A row with no drawing object can be neither checked nor reported, so it is skipped.
            // When there are several objects, only the first one is examined.
            if (oIdArray.Count == 0) {
               continue;
            }
            PpObjectId oReducerObjId = oIdArray.First.Value;
            ObjectId acReducerId = dlm.MakeAcDbObjectId(oReducerObjId);
            // A null or invalid AutoCAD id skips the reducer before any progress text is sent for
            // it.
            if (acReducerId.IsNull || !(acReducerId.IsValid)) {
               continue;
            }

            // store a message that this reducer is analyzing
            DrawingRuleItemNotify(CurrentValidationStatusText(acReducerId));

            // Get the 2 inputs/outputs of the reducer
            PnPRowIdArray oLineStartRowIds = dlm.GetRelatedRowIds(R_LineStartAsset, Role_Asset, nReducerRowId, Role_Line);
            PnPRowIdArray oLineEndRowIds = dlm.GetRelatedRowIds(R_LineEndAsset, Role_Asset, nReducerRowId, Role_Line);
            // A reducer lacking a line on either side has nothing to compare, so it is skipped
            // with no error. When several lines are related, only the first of each list is read.
            if (oLineStartRowIds.Count == 0 || oLineEndRowIds.Count == 0) {
               continue;
            }

            int nLineStartRowId = oLineEndRowIds.First.Value;
            int nLineEndRowId = oLineStartRowIds.First.Value;
            
            // These rows come from the project database. The reducer row is expected to have Size
            // and Size2 columns and both line rows a Size column, because the indexers below read
            // them unconditionally.
            PnPRow thisRow = pnpDb.GetRow(nReducerRowId);
            PnPRow lineStartRow = pnpDb.GetRow(nLineStartRowId);
            PnPRow lineEndRow = pnpDb.GetRow(nLineEndRowId);
            
            bool bSizesMatchLines = false;
            bool bNonReducing = false;
            bool bFlipped = false;
            
            // DBNull becomes the empty string, so two missing sizes compare as equal. For example,
            // a reducer with no Size next to a line with no Size counts as a match.
            string strReducerSize = (thisRow["Size"] is System.DBNull) ? string.Empty : ((string)thisRow["Size"]);
            string strReducerSize2 = (thisRow["Size2"] is System.DBNull) ? string.Empty : ((string)thisRow["Size2"]);
            string strLineStartSize = (lineStartRow["Size"] is System.DBNull) ? string.Empty : ((string)lineStartRow["Size"]);
            string strLineEndSize = (lineEndRow["Size"] is System.DBNull) ? string.Empty : ((string)lineEndRow["Size"]);

            // Are size values of pipelines jointed to same size?
            if(strReducerSize == strLineStartSize && strReducerSize2 == strLineEndSize) {
               bSizesMatchLines = true;
            }
            // A reducer is non-reducing only when its sizes already match the lines and its two
            // sizes are equal. Reducers whose sizes do not match the lines never reach either
            // error here.
            if (bSizesMatchLines && (strReducerSize == strReducerSize2)) {
               bNonReducing = true;
            }
            // Check reducers validation options
            if(bCheckNoReducing) {
               // If both pipelines are the same size but the reducer is set to reducer instead of spread we give an error
               if(bNonReducing) {
                  // non-reducing reducer
                  DrawingErrorNonReducingReducer drawingError = new DrawingErrorNonReducingReducer(GetDrawingGuid());
                  drawingError.ObjectId = oReducerObjId;
                  drawingError.DisplayName = GetAlternateDisplayName(drawingError);
                  ErrorsAdd(drawingError);
               }
            }
            // Geometry is examined only for a reducing reducer whose sizes match the two lines. A
            // reducer with mismatched sizes is never reported as flipped by this method.
            if(bCheckWrongFlipped) {
               if(bSizesMatchLines) {
                  if(!bNonReducing) {
                     // check to make sure the reducer is inserted correctly ie connected to the correct ends of the pipes.

                     // Get the ppobjectids of the inputs/outputs
                     PpObjectId oLineStartPpObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nLineStartRowId, m_oDatabase);
                     PpObjectId oLineEndPpObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nLineEndRowId, m_oDatabase);
                     // When either line has no drawing object, continue moves straight to the next
                     // reducer row. No error is recorded for this one.
                     if (oLineStartPpObjId.IsNull || oLineEndPpObjId.IsNull) {
                        continue;
                     }

                     // Get the acad ids of the inputs/outputs
                     ObjectId acLineStartId = dlm.MakeAcDbObjectId(oLineStartPpObjId);
                     ObjectId acLineEndId = dlm.MakeAcDbObjectId(oLineEndPpObjId);
                     if (acLineStartId.IsNull || !acLineStartId.IsValid || acLineEndId.IsNull || !acLineEndId.IsValid) {
                        continue;
                     }
                    
                     // Read-only transaction that is never committed. Leaving the using block
                     // disposes it and releases the reducer and the two lines opened in it.
                     using(Transaction oTransaction = tm.StartTransaction()) {
                        // Get the reducer's attachment points
                        Asset reducerAsset = (Asset) oTransaction.GetObject(acReducerId, OpenMode.ForRead);
                        Point3dCollection reducerAttachments = reducerAsset.AttachmentPoints;
                        
                        // end point of the line at the reducer's start
                        LineSegment oLineStart = (LineSegment) oTransaction.GetObject(acLineStartId, OpenMode.ForRead);
                        Point3d LineStartEndPoint = oLineStart.EndPoint;
                        
                        // start point of the line at the reducer's end
                        LineSegment oLineEnd = (LineSegment) oTransaction.GetObject(acLineEndId, OpenMode.ForRead);
                        Point3d LineEndStartPoint = oLineEnd.StartPoint;
                        
                        // Check the the wrong end to see if it has any of the reducer's attachment points.
                        bFlipped = Utils.checkLineReducerConnection(reducerAttachments, LineEndStartPoint, LineStartEndPoint, acLineEndId, acLineStartId);
                        
                        if (bFlipped) {
                           // flipped reducer
                           DrawingErrorFlippedReducer drawingError = new DrawingErrorFlippedReducer(GetDrawingGuid());
                           drawingError.ObjectId = oReducerObjId;
                           drawingError.DisplayName = GetAlternateDisplayName(drawingError);
                           ErrorsAdd(drawingError);
                        }
                     }
                  }
               }
            }
         }
      }

      // ------------------------------------------------------
      // validateAnnotations
      //
      internal void validateAnnotations()
      {
         // Reports P&ID annotations that are not free-standing and that either have no valid
         // target or sit farther from it than the project's AnnotationOffsetDistance. The distance
         // test is geometric. A circle of that radius around a reference point on the target is
         // intersected with the outline of the annotation's extents, and a centre-to-point
         // distance serves as the fallback.
         float fOffsetDist = m_ppdwg.OwnerProject.AnnotationOffsetDistance;
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;

         // A single transaction covers the whole model-space walk. Every entity, target and the
         // block table objects are opened read-only inside it.
         using (Transaction oTransaction = tm.StartTransaction()) {
            BlockTable oTable = (BlockTable)oTransaction.GetObject(m_oDatabase.BlockTableId, OpenMode.ForRead);
            BlockTableRecord oRecord = (BlockTableRecord)oTransaction.GetObject(oTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);

            // For each entity in model space...
            BlockTableRecordEnumerator enumer = oRecord.GetEnumerator();
            while (enumer.MoveNext())
            {
               // An empty progress message per entity keeps the manager's item count moving even
               // though no entity description is built.
               DrawingRuleItemNotify(string.Empty);
               Entity oEntity = (Entity)oTransaction.GetObject(enumer.Current, OpenMode.ForRead);
               if (AnnotationUtil.isPnIDAnnotationType(oEntity))
               {
                  // ...if the entity is an annotation...
                  PnIDAnnotation pa = new PnIDAnnotation(oEntity.ObjectId);
                  // Free-standing annotations are not expected to have a target, so they are never
                  // reported by this check.
                  if (!pa.FreeStanding)
                  {
                     // ... if the annotation has not set the FreeStanding bit...
                     ObjectId oTargetId = pa.TargetId;
                     // An invalid target makes the annotation orphaned at once. That error carries
                     // no offset distance and no issue object, because there is no target to point
                     // at.
                     if (!ValidationUtils.IsValidEntity(oTargetId))
                     {
                        // ... if the annotation doesn't have a target set, it's orphaned
                        DrawingErrorOrphanedAnnotation drawingError = new DrawingErrorOrphanedAnnotation(GetDrawingGuid());
                        // The entity's display name is stored first because
                        // GetAlternateDisplayName returns the existing DisplayName whenever it
                        // cannot read a Tag or class name for the error's object.
                        drawingError.DisplayName = Utils.GetEntityDisplayName(oEntity);
                        drawingError.ObjectId = dlm.MakeAcPpObjectId(enumer.Current);
                        drawingError.DisplayName = GetAlternateDisplayName(drawingError);
                        ErrorsAdd(drawingError);
                     }
                     else
                     {
                        Extents3d ext;
                        // GeometricExtents throws for entities without extents. NullExtents skips
                        // the annotation silently and any other status is thrown on to the caller.
                        try
                        {
                            ext = oEntity.GeometricExtents;
                        }
                        catch(Autodesk.AutoCAD.Runtime.Exception eCAD)
                        {
                            if(eCAD.ErrorStatus == ErrorStatus.NullExtents)
                            {
                                // this entity doesn't have any geometric extents
                                // (for example, Mtext with no contents)
                                continue;
                            }
                            else
                            {
                                //some unexpected exception - throw up
                                throw eCAD;
                            } 
                        }
                        // The target is opened with a direct cast and its extents are read without
                        // the NullExtents guard used for the annotation above.
                        Entity oTargetEnt = (Entity)oTransaction.GetObject(oTargetId, OpenMode.ForRead);
                        Extents3d targetExt = oTargetEnt.GeometricExtents;

                        Point3d pt1 = ext.MinPoint;
                        Point3d pt2 = new Point3d(pt1.X, ext.MaxPoint.Y, ext.MaxPoint.Z);
                        Point3d pt3 = ext.MinPoint;
                        Point3d pt4 = new Point3d(pt3.X, ext.MinPoint.Y, ext.MaxPoint.Z);
                        Point3d pt5 = ext.MaxPoint;
                        Point3d pt6 = ext.MaxPoint;
                        Point3d pt7 = new Point3d(pt6.X, ext.MinPoint.Y, ext.MaxPoint.Z);

                        bool bMtextIsCompletelyOutsideOfTargetExtents = true;
                        List<Autodesk.AutoCAD.DatabaseServices.Line> fourCornerLines = new List<Autodesk.AutoCAD.DatabaseServices.Line>();
                        // The four lines trace the outline of the annotation's extents in the
                        // plane Z = MaxPoint.Z. Extents (0,0,0)–(10,4,0) give the closed rectangle
                        // (0,0) → (10,0) → (10,4) → (0,4) → (0,0).
                        Autodesk.AutoCAD.DatabaseServices.Line fourCornerLine = new Autodesk.AutoCAD.DatabaseServices.Line(pt4, pt7);
                        fourCornerLines.Add(fourCornerLine);
                        fourCornerLine = new Autodesk.AutoCAD.DatabaseServices.Line(pt7, pt5);
                        fourCornerLines.Add(fourCornerLine);
                        fourCornerLine = new Autodesk.AutoCAD.DatabaseServices.Line(pt5, pt2);
                        fourCornerLines.Add(fourCornerLine);
                        fourCornerLine = new Autodesk.AutoCAD.DatabaseServices.Line(pt2, pt4);
                        fourCornerLines.Add(fourCornerLine);

                        // The reference point defaults to the centre of the target's extents. It
                        // takes the annotation's top Z so that the circle lies in the same plane
                        // as the outline.
                        Point3d midPoint = new Point3d((targetExt.MinPoint.X + targetExt.MaxPoint.X) / 2.0,
                                                      (targetExt.MinPoint.Y + targetExt.MaxPoint.Y) / 2.0,
                                                       ext.MaxPoint.Z);

                        LineSegment oLine = oTargetEnt as LineSegment;
                        if (oLine != null) {
                           // The target is a pipeline - get the midpoint of the line and find the closest point on that
                           // line instead of the mid point of the target extent. This will be a better comparison for long
                           // skinny pipelines that are cornered
                           Point3d avgPtLine = ((ext.MaxPoint + ext.MinPoint.GetAsVector()) / 2.0);
                           midPoint = oLine.GetClosestPointTo(avgPtLine, false);
                        }
                           
                        // The circle is centred on the reference point, faces +Z, and has the
                        // offset distance as its radius. The annotation counts as near when its
                        // outline meets this circle.
                        Circle offsetCircle = new Circle(midPoint,                      // point the circle center
                                                                       new Vector3d(0, 0, 1), // unit normal
                                                                       fOffsetDist);          // configured offset distance

                        foreach (Autodesk.AutoCAD.DatabaseServices.Line fourCornerLine1 in fourCornerLines) {
                           Point3dCollection ptCol = new Point3dCollection();
                           ptCol.Clear();
                           // With Intersect.OnBothOperands, only points that lie on both the
                           // finite edge and the circle are returned. One such point on any edge
                           // is enough to stop the search.
                           fourCornerLine1.IntersectWith(offsetCircle, Intersect.OnBothOperands, ptCol, 0, 0);

                           if (ptCol.Count != 0) {
                              bMtextIsCompletelyOutsideOfTargetExtents = false;
                              break;
                           }
                        }
                        // Fallback for outlines that do not cross the circle. The distance is
                        // measured from the extents centre, taken at Z 0, to the reference point.
                        // Example: with offset 5, centre (10,0,0) and reference point (13,4,0),
                        // the distance is 5, so the annotation is not orphaned.
                        if(bMtextIsCompletelyOutsideOfTargetExtents) {
                           Point3d extMidPt = new Point3d((ext.MinPoint.X + ext.MaxPoint.X) / 2.0, 
                                                          (ext.MinPoint.Y + ext.MaxPoint.Y) / 2.0, 0);
                           double distance = extMidPt.DistanceTo(midPoint);
                           if (distance <= fOffsetDist) {
                              bMtextIsCompletelyOutsideOfTargetExtents = false;
                           }
                        }

                        // Set the orphaned bit if it's really orphaned...
                        if (bMtextIsCompletelyOutsideOfTargetExtents)
                        {
                           DrawingErrorOrphanedAnnotation drawingError = new DrawingErrorOrphanedAnnotation(GetDrawingGuid());
                           drawingError.DisplayName = Utils.GetEntityDisplayName(oEntity);
                           drawingError.ObjectId = dlm.MakeAcPpObjectId(enumer.Current);
                           // OffsetToTarget records the distance that
                           // ValidationUtils.GetDistOfPtAndExtent returns for the reference point
                           // and the annotation's extents.
                           drawingError.OffsetToTarget = ValidationUtils.GetDistOfPtAndExtent(midPoint, ext);
                           // The target is added as an issue object, so the error refers to both
                           // the annotation and its target. The display name still comes from the
                           // annotation, because ObjectId is set.
                           drawingError.IssueObjectIds.AddLast(dlm.MakeAcPpObjectId(oTargetId));
                           drawingError.DisplayName = GetAlternateDisplayName(drawingError);
                           ErrorsAdd(drawingError);
                        }                        
                     }
                  }
               }
            }
            enumer.Dispose();
            oRecord.Dispose();
            oTable.Dispose();
         }
      }

      // ------------------------------------------------------
      // searchForAcadPrimitives
      //
      internal void searchForAcadPrimitives(bool bCheckAll, bool bCheckLines, bool bCheckPolylines,
                                            bool bCheckCircles, bool bCheckAnnotations, bool bCheckBlocks)
      {
         // Reports plain AutoCAD entities in model space whose category is enabled, each under its
         // category's rule GUID. bCheckAll enables every category and is the only switch for rays,
         // xlines and all other types. Entities recognised as P&ID by AnnotationUtil or
         // Utils.isPnIDClass are not reported.
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;

         using(Transaction oTransaction = tm.StartTransaction())
         {
            BlockTable oTable = (BlockTable) oTransaction.GetObject(m_oDatabase.BlockTableId, OpenMode.ForRead);
            BlockTableRecord oRecord = (BlockTableRecord) oTransaction.GetObject(oTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);
            // Counter shown in the progress text. The prefix increment makes the first entity
            // number 1.
            int entityCount = 0;

            // For each entity in model space...
            BlockTableRecordEnumerator enumer = oRecord.GetEnumerator();
            while (enumer.MoveNext())
            {
               DrawingRuleItemNotify(String.Format(LocalResources.IDS_PROCESS_DLG_CURRENT_STATUS_PROMPT_FOR_NON_PNID, ++entityCount));
               DBObject oDBObject = oTransaction.GetObject(enumer.Current, OpenMode.ForRead);
               // The category comes from the runtime type's own name, lowercased. A subclass with
               // its own type name falls to the default case rather than its base type's case.
               Type oType = oDBObject.GetType();
               // ...check if the current entity is a generic acad primitive type
               bool bGenericPrimitiveType = false;
   
               bool bPnIdEntity = false;
               string rule = string.Empty;
               Point3d position = Point3d.Origin;
               bool hasPosition = false;

               // Each case sets bGenericPrimitiveType from its option or bCheckAll, and picks the
               // rule GUID only when the type is enabled. A disabled type leaves rule empty, but
               // no error is built for it.
               switch (oType.Name.ToLower())
               {
                  case "blockreference":
                     bGenericPrimitiveType = (bCheckBlocks || bCheckAll) ? true : false;
                     if (bGenericPrimitiveType)
                        rule = Rules.AcadBlocks.Guid;
                     // P&ID annotations are block references too, and bPnIdEntity keeps them out
                     // of the report.
                     if (AnnotationUtil.isPnIDAnnotationType(oDBObject.Id))
                        bPnIdEntity = true;
                     {
                     // The braces are not governed by the if above, so every block reference
                     // records its insertion point for a possible error.
                     BlockReference br = oDBObject as BlockReference;
                       position = br.Position;
                       hasPosition = true;
                     }
                     break;
                  case "line":
                  case "mline":
                     // Lines and multilines share the lines option and rule.
                     bGenericPrimitiveType = (bCheckLines || bCheckAll) ? true : false;
                     if (bGenericPrimitiveType)
                        rule = Rules.AcadLines.Guid;
                     break;
                  case "circle":
                     bGenericPrimitiveType = (bCheckCircles || bCheckAll) ? true : false;
                     if (bGenericPrimitiveType)
                        rule = Rules.AcadCircles.Guid;
                     break;
                  case "polyline":
                  case "polyline2d":
                  case "polyline3d":
                     // Lightweight, 2D and 3D polylines share the polylines option and rule.
                     bGenericPrimitiveType = (bCheckPolylines || bCheckAll) ? true : false;
                     if (bGenericPrimitiveType)
                        rule = Rules.AcadPolylines.Guid;
                     break;
                  case "mtext":
                  case "leader":
                  case "dimension":
                  case "aligneddimension":
                  case "angulardimension":
                  case "diametricdimension":
                  case "ordinatedimension":
                  case "radialdimension":
                  case "radialdimensionlarge":
                  case "rotateddimension":
                  case "arcdimension":
                  case "attributedefinition":
                  case "table":
                     // Mtext, leaders, the dimension types, attribute definitions and tables share
                     // the annotations option and rule. None of them is tested for being P&ID.
                     bGenericPrimitiveType = (bCheckAnnotations || bCheckAll) ? true : false;
                     if (bGenericPrimitiveType)
                        rule = Rules.AcadAnnotations.Guid;
                     break;
                  case "dbtext":
                     // Single-line text also falls under the annotations option, but text that is
                     // a P&ID annotation is excluded.
                     bGenericPrimitiveType = (bCheckAnnotations || bCheckAll) ? true : false;
                     if (bGenericPrimitiveType)
                        rule = Rules.AcadAnnotations.Guid;
                     if (AnnotationUtil.isPnIDAnnotationType(oDBObject.Id))
                        bPnIdEntity = true;
                     break;
                  case "ray":
                     // Rays are reported only under bCheckAll. Their base point becomes the error
                     // location.
                     bGenericPrimitiveType = (bCheckAll) ? true : false;
                     if (bGenericPrimitiveType)
                        rule = Rules.AcadAllEntities.Guid;
                     bPnIdEntity = Utils.isPnIDClass(oDBObject);
                     {
                     Ray r = oDBObject as Ray;
                       position = r.BasePoint;
                       hasPosition = true;
                     }
                     break;
                  case "xline":
                     bGenericPrimitiveType = (bCheckAll) ? true : false;
                     if (bGenericPrimitiveType)
                        rule = Rules.AcadAllEntities.Guid;
                     bPnIdEntity = Utils.isPnIDClass(oDBObject);
                     {
                     Xline xl = oDBObject as Xline;
                       position = xl.BasePoint;
                       hasPosition = true;
                     }
                     break;
                  default:
                     // Any type not named above, P&ID custom objects included, is a candidate only
                     // under bCheckAll. Utils.isPnIDClass then keeps the P&ID ones out.
                     bGenericPrimitiveType = (bCheckAll) ? true : false;
                     if (bGenericPrimitiveType)
                        rule = Rules.AcadAllEntities.Guid;
                     bPnIdEntity = Utils.isPnIDClass(oDBObject);
                     break;
               }
         
               // An error needs both an enabled category and a non-P&ID entity. Example: a Circle
               // with only bCheckCircles set is reported under the circles rule, while a Ray with
               // the same options is not.
               if (bGenericPrimitiveType && !bPnIdEntity)
               {
            // ...add the error
                  DrawingErrorAcadPrimitive drawingError = new DrawingErrorAcadPrimitive(rule, GetDrawingGuid());
                  // The display name is built from the object cast to Entity and is later replaced
                  // if a Tag or class name can be read.
                  drawingError.DisplayName = Utils.GetEntityDisplayName(oDBObject as Entity);
                  drawingError.ObjectId = dlm.MakeAcPpObjectId(enumer.Current);
                  // Only block references, rays and xlines set a location. Other errors keep the
                  // point unset.
                  if(hasPosition) {
                    drawingError.Point = position;
                  }
                  drawingError.DisplayName = GetAlternateDisplayName(drawingError);
                  ErrorsAdd(drawingError);
               }
            }
            
            enumer.Dispose();
            oRecord.Dispose();
            oTable.Dispose();
         }
      }
         
      // ------------------------------------------------------
      // validateLineTerminations
      //
      internal void validateLineTerminations()
      {
         // Reports one error per open end of every pipeline and signal line drawing object, with
         // isLineTerminated deciding which ends are open. Each error carries the line's class name
         // as its fallback display name and the open end as its point.
         DataLinksManager dlm = GetDataLinksManager();

         PnPRowIdArray oRowIds;         
         
         // All pipeline rows come first, then all signal line rows.
         oRowIds = GetLineSegmentRowIds();
         foreach(int nPipelineRowId in oRowIds)
         {
            // store a message that rule is starting to analyze
            DrawingRuleItemNotify(string.Empty);

            // A line row can map to several drawing objects, and each one is checked for its own
            // ends.
            PpObjectIdArray oIdArray = ValidationUtils.GetAllPpObjectIdsFromRowId(dlm, nPipelineRowId, m_oDatabase);
            foreach (PpObjectId oPpObjId in oIdArray)
            {
               ObjectId acLineId = dlm.MakeAcDbObjectId(oPpObjId);
               
               if (oPpObjId.IsNull || acLineId.IsNull)
                  return;
               
               //List of points that are not attached to anything.
               List<Point3d> listPoints = null;
               
               // store a message that the line is being checked
               DrawingRuleItemNotify(CurrentValidationStatusText(acLineId));

               // check if this line has all its endpoints terminated
               if (!isLineTerminated(acLineId, out listPoints))
               {
                  // listPoints is filled only for an unterminated line and holds the start before
                  // the end. A line open at both ends therefore gets two errors with the same
                  // object id and different points.
                  if (listPoints != null)
                  {
                     foreach (Point3d point in listPoints)
                     {
                        DrawingErrorLineNotTerminated drawingError = new DrawingErrorLineNotTerminated(GetDrawingGuid());
                        // The class name of the row stands as the display name when
                        // GetAlternateDisplayName cannot find a Tag or class name.
                        drawingError.DisplayName = dlm.GetObjectClassname(nPipelineRowId);
                        drawingError.ObjectId = oPpObjId;
                        drawingError.Point = point;
                        drawingError.DisplayName = GetAlternateDisplayName(drawingError);
                        ErrorsAdd(drawingError);
                     }
                  }
               }
            }
         }
      }

      // ------------------------------------------------------
      // searchForSizeAndSpecMismatches
      //
      internal bool searchForSizeAndSpecMismatches(bool bCheckSize, bool bCheckSpec)
      {
         // Compares each pipeline or signal line's Size and Spec with those of its inline assets,
         // nozzles, and inline assets or instruments at its ends. A mismatch on either property
         // gives one error. Returns false when both options are off, or when a line or asset has
         // no drawing object, which also stops the remaining checks. Returns true otherwise.
         DataLinksManager dlm = GetDataLinksManager();
         PnPRowIdArray oRowIds;         

         oRowIds = GetLineSegmentRowIds();
         // With both comparisons off there is nothing to report, so the method returns false
         // before touching any row.
         if(!bCheckSize && !bCheckSpec)
            return false;

         foreach(int nPipelineRowId in oRowIds)
         {
            // store a message each pipeline being checked
            DrawingRuleItemNotify(string.Empty);

            PnPDatabase oPnPDb = dlm.GetPnPDatabase();
            PnPRow oPipelineRow = oPnPDb.GetRow(nPipelineRowId);
            PpObjectId oPpPipelineObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nPipelineRowId, m_oDatabase);
            ObjectId acPipelineObjId = dlm.MakeAcDbObjectId(oPpPipelineObjId);
            // A line row without a drawing object returns false here and ends the whole method. It
            // does not just skip this line.
            if ((oPpPipelineObjId.IsNull) || (acPipelineObjId.IsNull))
               return false;

            // check if the line has the columns of size and spec. Legacy drawing data may not have those columns.
            if(!oPipelineRow.Table.AllColumns.Contains("Size") || !oPipelineRow.Table.AllColumns.Contains("Spec"))
               continue;

            // DBNull becomes the empty string, so a line and an asset that both lack a value
            // compare as equal.
            string strLineSize = (oPipelineRow["Size"] is System.DBNull ) ? string.Empty : ((string) oPipelineRow["Size"]);
            string strLineSpec = (oPipelineRow["Spec"] is System.DBNull ) ? string.Empty : ((string) oPipelineRow["Spec"]);

            // The asset list holds inline assets first, then nozzles, then end assets whose class
            // is kind of InlineAssets or InlineInstruments, with no row repeated.
            PnPRowIdArray oAssetsRowIdsRelatedToLine = GetRelatedAssetsForLineMismatchCheck(nPipelineRowId);
            // Assets at the line's start decide below whether a reducer or relief valve is
            // compared on Size2.
            PnPRowIdArray oLineStartRowIds = dlm.GetRelatedRowIds(R_LineStartAsset, Role_Line, nPipelineRowId, Role_Asset);
            dlm.GetRelatedRowIds(R_LineEndAsset, Role_Line, nPipelineRowId, Role_Asset);

            // Iterate through the list of all of the assets related to the pipeline 
            // to check size and spec mismatches
            foreach (int nRelatedAssetRowId in oAssetsRowIdsRelatedToLine)
            {
               PpObjectId oPpRelatedAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nRelatedAssetRowId, m_oDatabase);
               ObjectId acRelatedAssetObjId = dlm.MakeAcDbObjectId(oPpRelatedAssetObjId);
               if ((oPpRelatedAssetObjId.IsNull) || (acRelatedAssetObjId.IsNull))
                  return false;

               string strClassname = dlm.GetObjectClassname(nRelatedAssetRowId);

               // IsKindOf tests the class hierarchy, so subclasses of Reducers or ReliefValves are
               // treated the same as those base classes.
               bool bIsReducer = oPnPDb.Tables[strClassname].IsKindOf("Reducers");
               bool bIsReliefValveOrRuptureDisk = oPnPDb.Tables[strClassname].IsKindOf("ReliefValves");

               bool bIsLineStartAsset = false;
               if(oLineStartRowIds.Contains(nRelatedAssetRowId))
                  bIsLineStartAsset = true;
                     
               PnPRow oAssetRow = oPnPDb.GetRow(nRelatedAssetRowId);

               // store a message each pipeline being checked
               DrawingRuleItemNotify(CurrentValidationStatusText(acRelatedAssetObjId));

               // Get value of size of the related asset (Eg: Catalog Value). In case of Reducers and
               // ReliefValves/RuptureDisk we use Inlet size and not the default Size
               bool bAssetSizeReadError = false;
               bool bAssetSpecReadError = false;
               string strAssetSize = string.Empty;
               string strAssetSpec = string.Empty;
               // A missing column sets a read-error flag, which suppresses that comparison only.
               // An asset lacking a Spec column can still raise a size error.
               if(!oAssetRow.Table.AllColumns.Contains("Size"))
                  bAssetSizeReadError = true;
               else
               {
                  // Example: a reducer with Size "4" and Size2 "2" at the start of a line of size
                  // "2" is compared on Size2 and matches. The same reducer at that line's end is
                  // compared on Size "4" and raises a mismatch.
                  if((bIsReducer || bIsReliefValveOrRuptureDisk) && bIsLineStartAsset)
                     strAssetSize = (oAssetRow["Size2"] is System.DBNull ) ? string.Empty : ((string) oAssetRow["Size2"]);
                  else
                     strAssetSize = (oAssetRow["Size"] is System.DBNull ) ? string.Empty : ((string) oAssetRow["Size"]);
               }
               if(!oAssetRow.Table.AllColumns.Contains("Spec"))
                  bAssetSpecReadError = true;
               else
               {
                  strAssetSpec = (oAssetRow["Spec"] is System.DBNull ) ? string.Empty : ((string) oAssetRow["Spec"]);
               }

               string drawingGuid = GetDrawingGuid(); 
                    
               // Check for mismatch and add an error item
               if( bCheckSize && strLineSize != strAssetSize && !bAssetSizeReadError)
               {
                  DrawingError drawingError = null;
                  // Reducers get the reducer-specific size error. A spec mismatch on a reducer
                  // uses the SpecMismatchBreak error instead of the basic one.
                  if(bIsReducer)
                     drawingError = new DrawingErrorSizeMismatchReducer(drawingGuid);
                  else
                     drawingError = new DrawingErrorSizeMismatchBasic(drawingGuid);
                  drawingError.AssetSize = strAssetSize;
                  drawingError.LineSize = strLineSize;
                  
                  drawingError.DisplayName = strClassname;
                  drawingError.ObjectId = oPpRelatedAssetObjId;
                  // The asset is the error's main object and the line its issue object, so
                  // GetAlternateDisplayName names the error after the asset.
                  drawingError.IssueObjectIds.AddLast(oPpPipelineObjId);
                  drawingError.DisplayName = GetAlternateDisplayName(drawingError);
                  ErrorsAdd(drawingError);
               }

               // Check for mismatch and add an error item
               if(bCheckSpec && strLineSpec != strAssetSpec && !bAssetSpecReadError)
               {
                  DrawingError drawingError = null;
                  if(bIsReducer)
                     drawingError = new DrawingErrorSpecMismatchBreak(drawingGuid);
                  else
                     drawingError = new DrawingErrorSpecMismatchBasic(drawingGuid);
                  drawingError.AssetSpec = strAssetSpec;
                  drawingError.LineSpec = strLineSpec;

                  drawingError.DisplayName = strClassname;
                  drawingError.ObjectId = oPpRelatedAssetObjId;
                  drawingError.IssueObjectIds.AddLast(oPpPipelineObjId);
                  drawingError.DisplayName = GetAlternateDisplayName(drawingError);
                  ErrorsAdd(drawingError);
               }
            }
         }
         // Reached only after every line and asset had a drawing object.
         return true;
      }
      #endregion

      #region private utility methods
//-----------------------------------------------------------------------------
// Checks whether both ends of a line are terminated. The end points that are
// not terminated are returned in 'openEndPoints'.
//-----------------------------------------------------------------------------
      private bool isLineTerminated(ObjectId objId, out List<Point3d> openEndPoints)
      {
         // openEndPoints stays null on every path that returns true.
         openEndPoints = null;
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;

         using(Transaction trans = tm.StartTransaction())
         {
            // An object that is not a LineSegment counts as terminated and yields no open points.
            LineSegment oLine = trans.GetObject(objId, OpenMode.ForRead) as LineSegment;
            if (oLine == null) {
               return true;
            }
            PpObjectId ppLineObjId = dlm.MakeAcPpObjectId(objId);
            // A null filter returns every line object on the line, so nCount counts all of them,
            // not only the endline objects.
            LineObjectCollection oLineObjects = oLine.GetLineObjectCollection(null);

            // Find the endline objects on this line
            int nCount = 0;
            LineObject oStartObject = null;
            LineObject oEndObject = null;
            // The first object is stored as the start only when it is an endline object, and every
            // later endline object overwrites the end. Example: [Endline A, inline valve, Endline
            // B] gives both ends; [inline valve, Endline B] gives only the end.
            foreach (LineObject oLineObject in oLineObjects) {
               ++nCount;
               if (nCount == 1 && oLineObject is EndlineObject) {
                  oStartObject = oLineObject;
               } else if (oLineObject is EndlineObject) {
                  oEndObject = oLineObject;
               }
            }
            bool bStart = (oStartObject != null);
            bool bEnd = (oEndObject != null);

            // A single joined object decides which end of the line is terminated.
            if ((nCount == 1) && (oStartObject != null)) {
               // With exactly one line object that is an endline, bStart is already true and bEnd
               // false. The geometry below can move the termination to the end, or leave it at the
               // start when nothing matches.
               PpObjectId ppJoinedObjId = dlm.MakeAcPpObjectId(oStartObject.ObjectId);
               DBObject oJoinedObject = trans.GetObject(oStartObject.ObjectId, OpenMode.ForRead);
               if (oJoinedObject == null)
                  return true;

               // A joined line terminates our start when our start point lies on it, and otherwise
               // our end when our end point lies on it.
               if (oJoinedObject is LineSegment) {
                  LineSegment oLineTarget = oJoinedObject as LineSegment;
                  if (ValidationUtils.IsPointOnLineSegment(oLineTarget, oLine.StartPoint)) {
                     //Line has the start terminated
                     bStart = true;
                     bEnd = false;
                  } else if (ValidationUtils.IsPointOnLineSegment(oLineTarget, oLine.EndPoint)) {
                     //Line has the end terminated.
                     bStart = false;
                     bEnd = true;
                  }
               }

               if (oJoinedObject is Asset) {
                  // Attachment points here include owned assets' points and any leader anchor.
                  // Each point on this line that equals one of its ends selects that end, and the
                  // last such point decides.
                  List<PointData> olist = GetAttachmentPointsFromAsset(ppJoinedObjId, false);
                  if (olist.Count > 0) {
                     foreach (PointData o in olist) {
                        if (ValidationUtils.IsPointOnLineSegment(oLine, o.Point)) {
                           if (ValidationUtils.FuzzyPointEqualTo(o.Point, oLine.StartPoint)) {
                              bStart = true;
                              bEnd = false;
                           } else if (ValidationUtils.FuzzyPointEqualTo(o.Point, oLine.EndPoint)) {
                              bStart = false;
                              bEnd = true;
                           }
                        }
                     }
                  } else {
                     // For an asset without attachment points, the LineStartAsset and LineEndAsset
                     // relationships decide instead. When both contain the asset, the end wins
                     // because it is tested second.
                     PpObjectIdArray startAssetObjs = dlm.GetRelatedAcPpObjectIds(R_LineStartAsset, Role_Line, ppLineObjId, Role_Asset);
                     if (startAssetObjs.Contains(ppJoinedObjId)) {
                        bStart = true;
                        bEnd = false;
                     }

                     PpObjectIdArray endAssetObjs = dlm.GetRelatedAcPpObjectIds(R_LineEndAsset, Role_Line, ppLineObjId, Role_Asset);
                     if (endAssetObjs.Contains(ppJoinedObjId)) {
                        bStart = false;
                        bEnd = true;
                     }
                  }
               }
            }

            // Open ends are listed start first, then end, which fixes the order of the errors
            // validateLineTerminations creates.
            if (!bStart || !bEnd) {
               openEndPoints = new List<Point3d>();
               if (!bStart)
                  openEndPoints.Add(oLine.StartPoint);
               if (!bEnd)
                  openEndPoints.Add(oLine.EndPoint);
            }

            return bStart && bEnd;
         }
      }

      // ------------------------------------------------------
      // offpageResolve
      //
      internal void offpageResolve()
      {
         // Reports every connector drawing object that isOffpageResolved rejects. A connector row
         // with several drawing objects can yield several errors.
         DataLinksManager dlm = GetDataLinksManager();
         // For each offpage...
         PnPRowIdArray oConnectorRowIds;
         PpObjectIdArray oIdArray;
         
         oConnectorRowIds = dlm.SelectAcPpRowIds(m_oDatabase, "Connectors");
         foreach(int nConnectorRowId in oConnectorRowIds)
         {
            // store a message that rule is starting to analyze
            DrawingRuleItemNotify(string.Empty);

            // Every drawing object of the row is checked, not just the first.
            oIdArray = dlm.FindAcPpObjectIds(nConnectorRowId);
            foreach (PpObjectId oPpConnectorObjId in oIdArray)
            {
               // store a message that offpage connector is being analyzed
               DrawingRuleItemNotify(CurrentValidationStatusText(dlm.MakeAcDbObjectId(oPpConnectorObjId)));

               // Each unresolved object gets its own error, with the connector as its object.
               if (!isOffpageResolved(oPpConnectorObjId))
               {
                  // add an issue to the issues collection
                  DrawingErrorUnresolvedOffPageConnector drawingError = new DrawingErrorUnresolvedOffPageConnector(GetDrawingGuid());
                  drawingError.ObjectId = oPpConnectorObjId;
                  drawingError.DisplayName = GetAlternateDisplayName(drawingError);
                  ErrorsAdd(drawingError);
               }
            }
         }
      }

      // ------------------------------------------------------
      // isOffpageResolved
      //
      private bool isOffpageResolved(PpObjectId ppObjId)
      {
         // A connector is resolved when it has a connected line, a partner connector through
         // ConnectorsRelationship, and the same line group number as that partner. Every read goes
         // through the DataLinksManager, so the transaction opens no drawing objects.
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;

         using (Transaction oTransaction = tm.StartTransaction())
         {
            // A connector with no line attached can never be resolved.
            PpObjectIdArray connectLineObjs = dlm.GetRelatedAcPpObjectIds("LineOffPageConnector", "OffPageConnector", ppObjId, "Line");
            if(connectLineObjs.Count == 0)
            {
               return false;
            }
            // The partner may sit in either role of ConnectorsRelationship, so both directions are
            // queried.
            PpObjectIdArray connector2ConnectorObjs = dlm.GetRelatedAcPpObjectIds( "ConnectorsRelationship", 
                                                                                   "Connector1", 
                                                                                   ppObjId, 
                                                                                   "Connector2");
            PpObjectIdArray connector1ConnectorObjs = dlm.GetRelatedAcPpObjectIds( "ConnectorsRelationship", 
                                                                                   "Connector2", 
                                                                                   ppObjId, 
                                                                                   "Connector1");

            PpObjectId ppConnectorObjId = new PpObjectId();
            if(connector2ConnectorObjs.Count == 0 && connector1ConnectorObjs.Count == 0)
            {
               return false;
            }
            else if(connector2ConnectorObjs.Count>0)
            {
               // The loop keeps the last partner found. The Connector2 list is used whenever it is
               // non-empty, even if the other list has entries too.
               foreach(PpObjectId tmpObjId in connector2ConnectorObjs)
               {
                  ppConnectorObjId = tmpObjId;
               }
            }
            else if(connector1ConnectorObjs.Count>0)
            {
               foreach(PpObjectId tmpObjId in connector1ConnectorObjs)
               {
                  ppConnectorObjId = tmpObjId;
               }
            }

            // check if the line groups match from both sides, else raise an error flag
            string strGroupNum1 = GetLineGroupNumber(ppObjId);
            // Exact match of the two line group numbers by CompareTo. Example: "L-100" against
            // "L-100" is resolved, and "L-100" against "L-101" is not. Two empty numbers also
            // count as a match.
            string strGroupNum2 = GetLineGroupNumber(ppConnectorObjId);
            if(strGroupNum1.CompareTo(strGroupNum2) != 0)
            {
               return false;
            }
            // Nothing was changed, so the transaction is aborted. The early returns simply dispose
            // it without a commit.
            oTransaction.Abort();
         }
         return true;
      }

      // ------------------------------------------------------
      // GetPpObjectIdWithDwgId
      //
      PpObjectId GetPpObjectIdWithDwgId(PpObjectIdArray pArr, int dwgId)
      {
         // Returns the first id in pArr from drawing dwgId, or PpObjectId.Null when none matches
         // or pArr is empty.
         PpObjectId retVal = PpObjectId.Null;
         foreach (PpObjectId id in pArr)
         {
            if (id.DwgId == dwgId) 
            {
               retVal = id;
               break;
            }
         }
         return retVal;
      }

      // ------------------------------------------------------
      // GetLineGroupNumber
      //
      private string GetLineGroupNumber(PpObjectId ppOffpageId)
      {         
         // Finds the LineNumber of the PipeLineGroup that contains the line attached to the given
         // connector, looking only in the connector's own drawing. Returns "" when the connector
         // is null, has no line in its drawing, or no group there contains that line.
         DataLinksManager dlm = GetDataLinksManager();
         string strLineNumber = "";
         if (ppOffpageId.IsNull) {
            return strLineNumber;
         }

         PpObjectIdArray connectLineObjs = dlm.GetRelatedAcPpObjectIds("LineOffPageConnector", "OffPageConnector", ppOffpageId, "Line");
         // arbitrarily select one
         if (connectLineObjs.Count == 0) {
            return strLineNumber;
         }
         // Only the attached line that lives in the same drawing as the connector is used, because
         // the group lookup below is limited to that drawing.
         PpObjectId ppLineObjId = GetPpObjectIdWithDwgId(connectLineObjs, ppOffpageId.DwgId);
         if (ppLineObjId.IsNull) {
            return strLineNumber;
         }

         // Group rows are selected by the connector's DwgId rather than by m_oDatabase, so this
         // also works for a partner connector in another drawing.
         PnPRowIdArray oRowIds = dlm.SelectAcPpRowIds(ppOffpageId.DwgId, "PipeLineGroup");

         foreach (int nRowId in oRowIds)
         {
            PpObjectIdArray ppGroupObjIds = dlm.FindAcPpObjectIds(nRowId);
            PpObjectId ppGroupObjId = GetPpObjectIdWithDwgId(ppGroupObjIds, ppOffpageId.DwgId);
            if (ppGroupObjId.IsNull) {
               continue;
            }
            // Only a group whose PipeLineGroupRelationship includes the line supplies the number.
            // If several do, the last one read wins.
            PpObjectIdArray connectObjs = dlm.GetRelatedAcPpObjectIds( R_PipeLineGroup, Role_PipeLineGroup, ppGroupObjId, Role_PipeLine);
            // make sure it's really connected to us.
            if (connectObjs.Contains(ppLineObjId)) {
               StringCollection names = new StringCollection();
               names.Add("LineNumber");
               // Only LineNumber is requested, so vals[0] is its value.
               StringCollection vals = dlm.GetProperties(ppGroupObjId, names, true);
               strLineNumber = vals[0];
            }
         }
         return strLineNumber;
      }

      // ------------------------------------------------------
      // GetLineSegmentRowIds
      //
      // retrieves all pipelines and signal lines from the drawing
      //
      private PnPRowIdArray GetLineSegmentRowIds()
      {
         DataLinksManager dlm = GetDataLinksManager();
         // Pipelines are appended first and signal lines after them. Both selections are limited
         // to this drawing.
         PnPRowIdArray ppPipeLineRowIds = dlm.SelectAcPpRowIds(m_oDatabase, "PipeLines");
         PnPRowIdArray ppSignalLineRowIds = dlm.SelectAcPpRowIds(m_oDatabase, "SignalLines");
         PnPRowIdArray ppLineRowIds = new PnPRowIdArray();
         foreach (int nRowId in ppPipeLineRowIds)
         {
            ppLineRowIds.AddLast(nRowId);
         }
         foreach (int nRowId in ppSignalLineRowIds)
         {
            ppLineRowIds.AddLast(nRowId);
         }
         return ppLineRowIds;
      }

      // ------------------------------------------------------
      // GetRelatedAttachmentPointsForAsset
      //
      //get all completely-owned objects attachment points, which are attached
      private Point3dCollection GetRelatedAttachmentPointsForAsset(PpObjectId oAssetObjId)
      {
         // Returns the attachment points of every asset owned through AssetOwnership, concatenated
         // in relationship order. The callers use only the count.
         Point3dCollection oOwnedObjAttachmentPoints = new Point3dCollection();

         TransactionManager tm = m_oDatabase.TransactionManager;
         DataLinksManager dlm = GetDataLinksManager();
         int nAssetRowId = dlm.FindAcPpRowId(oAssetObjId);
         //handle assetownership
         PnPRowIdArray oOwnedAssetRowIds = dlm.GetRelatedRowIds("AssetOwnership", "Owner", nAssetRowId, "Owned");  

         // One read-only transaction per owned asset. The direct cast expects each owned object to
         // be an Asset.
         foreach(int nOwnedAssetRowId in oOwnedAssetRowIds)
         {
            PpObjectId ppOwnedAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nOwnedAssetRowId, m_oDatabase);
            ObjectId oOwnedAssetObjId = dlm.MakeAcDbObjectId(ppOwnedAssetObjId);               
            using(Transaction oTransaction = tm.StartTransaction())
            {
               Asset oOwnedAsset = (Asset) oTransaction.GetObject(oOwnedAssetObjId, OpenMode.ForRead);
               foreach(Point3d oAttachmentPoint in oOwnedAsset.AttachmentPoints)
               {
                  oOwnedObjAttachmentPoints.Add(oAttachmentPoint);
               }
            }
         }
         return oOwnedObjAttachmentPoints;
      }

      // ------------------------------------------------------
      // GetRelatedLinesForAsset
      //
      private ObjectIdCollection GetRelatedLinesForAsset(int nAssetRowId, bool bPipeLineOnly)
      {
         // Lines come from the asset's own LineSegmentIds list, not from project relationships.
         // With bPipeLineOnly, only lines whose class is kind of PipeLines are kept, each id once.
         ObjectIdCollection oLineSegmentIds = new ObjectIdCollection();

         DataLinksManager dlm = GetDataLinksManager();
         PnPDatabase oPnpDb = dlm.GetPnPDatabase();
         TransactionManager tm = m_oDatabase.TransactionManager;

         using(Transaction oTransaction = tm.StartTransaction())
         {
            PpObjectId ppAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nAssetRowId, m_oDatabase);
            ObjectId acAssetObjId = dlm.MakeAcDbObjectId(ppAssetObjId);
            Asset oAsset = (Asset) oTransaction.GetObject(acAssetObjId, OpenMode.ForRead);
            // An asset with no lines returns an empty collection in either mode.
            if(oAsset.LineSegmentIds.Count == 0)
            {
               return oLineSegmentIds;
            }
            if(bPipeLineOnly)
            {
               foreach (ObjectId tmpId in oAsset.LineSegmentIds)
               {
                  LineSegment ols = (LineSegment)oTransaction.GetObject(tmpId, OpenMode.ForRead);
                    
                  string strClassname = ols.ClassName;
                  // The class is looked up by the line's ClassName in the project tables, so
                  // signal lines and other line classes are dropped here.
                  bool IsPipeLine     = oPnpDb.Tables[strClassname].IsKindOf("PipeLines");
                  if(IsPipeLine && !oLineSegmentIds.Contains(tmpId))
                  {
                     oLineSegmentIds.Add(tmpId);
                  }
               }
            }
            else
            {
               // Without the filter, the asset's own collection is returned as is, so duplicates
               // and non-pipeline lines stay in it.
               oLineSegmentIds = oAsset.LineSegmentIds;
            }
         
         }
         return oLineSegmentIds;
      }

      // ------------------------------------------------------
      // GetRelatedLinesForBreaker
      //
      private PnPRowIdArray GetRelatedLinesForBreaker(int nAssetRowId)
      {
         DataLinksManager dlm = GetDataLinksManager();
         // Lines related to a line breaker through SegmentBreak, queried from the Break role.
         PnPRowIdArray ppBreakRelatedLineRowIds = dlm.GetRelatedRowIds("SegmentBreak", "Break", nAssetRowId, "Line");
         return ppBreakRelatedLineRowIds;
      }

      // ------------------------------------------------------
      // GetRelatedLinesForConnector
      //
      private PnPRowIdArray GetRelatedLinesForConnector(int nAssetRowId)
      {
         DataLinksManager dlm = GetDataLinksManager();
         // Lines related to an off-page connector through LineOffPageConnector.
         PnPRowIdArray oConnectRelatedLineRowIds = dlm.GetRelatedRowIds("LineOffPageConnector", "OffPageConnector", nAssetRowId, "Line");
         return oConnectRelatedLineRowIds;
      }

      // ------------------------------------------------------
      // GetRelatedInlineAssetsForLine
      //
      private PnPRowIdArray GetRelatedInlineAssetsForLine(int nLineRowId)
      {
         DataLinksManager dlm = GetDataLinksManager();
         // Assets placed inline on the line through LineInlineAsset.
         PnPRowIdArray ppInlineAssetRowIds = dlm.GetRelatedRowIds("LineInlineAsset", "Line", nLineRowId, "Asset");
         return ppInlineAssetRowIds;
      }

      // ------------------------------------------------------
      // GetRelatedNozzleAssetsForLine
      //
      private PnPRowIdArray GetRelatedNozzleAssetsForLine(int nLineRowId)
      {
         DataLinksManager dlm = GetDataLinksManager();
         // Nozzles related to the line through LineNozzle.
         PnPRowIdArray ppNozzleRowIds = dlm.GetRelatedRowIds("LineNozzle", "Line", nLineRowId, "Nozzle");
         return ppNozzleRowIds;
      }

      // ------------------------------------------------------
      // GetRelatedEndAssetsForLine
      //
      private PnPRowIdArray GetRelatedEndAssetsForLine(int nLineRowId, int checkMismatchFlag)
      {
         // Collects the assets at the line's start and end into one list without repeats, keeping
         // those that checkMismatchFlag selects. Start assets come first.
         DataLinksManager dlm = GetDataLinksManager();
         PnPRowIdArray ppStartAssetRowIds = dlm.GetRelatedRowIds(R_LineStartAsset, Role_Line, nLineRowId, Role_Asset);
         PnPRowIdArray ppEndAssetRowIds = dlm.GetRelatedRowIds(R_LineEndAsset, Role_Line, nLineRowId, Role_Asset);
         PnPRowIdArray ppAssetRowIds = new PnPRowIdArray();
         // Both calls append to the same list, so an asset at both ends appears once.
         GetRelatedEndAssetsForLine(ppStartAssetRowIds, checkMismatchFlag, ppAssetRowIds);
         GetRelatedEndAssetsForLine(ppEndAssetRowIds, checkMismatchFlag, ppAssetRowIds);
         return ppAssetRowIds;
      }      
      
      // ------------------------------------------------------
      // GetRelatedEndAssetsForLine
      //
      private void GetRelatedEndAssetsForLine(PnPRowIdArray oRelatedAssetRowIds, int checkMismatchFlag, PnPRowIdArray oAssetRowIds)
      {
         // Appends each asset row from oRelatedAssetRowIds to oAssetRowIds when the flag selects
         // it and it is not already there.
         DataLinksManager dlm = GetDataLinksManager();
         PnPDatabase oPnpDb = dlm.GetPnPDatabase();

         foreach(int nRowId in oRelatedAssetRowIds)
         {
            string strClassname = dlm.GetObjectClassname(nRowId);
            bool IsInlineAsset = oPnpDb.Tables[strClassname].IsKindOf("InlineAssets");
            bool IsInlineInstrument = oPnpDb.Tables[strClassname].IsKindOf("InlineInstruments");
            // The ForAll bit keeps every asset regardless of class. Otherwise an asset is kept
            // when its class is kind of InlineAssets with bit 2 set, or kind of InlineInstruments
            // with bit 4 set. Example: with flag 6, an asset of neither kind is dropped.
            if((checkMismatchFlag & (int)CheckEndAssetSizeMismatch.eCheckEndAssetSizeMismatchForAll) != 0)
            {
               if(!oAssetRowIds.Contains(nRowId))
               {
                  oAssetRowIds.AddLast(nRowId);
               }
            }
            else if( ( ((checkMismatchFlag & (int)CheckEndAssetSizeMismatch.eCheckEndAssetSizeMismatchForInlineAssets) != 0) &&
                     (IsInlineAsset != false) )                                                                                  ||
                     ( ((checkMismatchFlag & (int)CheckEndAssetSizeMismatch.eCheckEndAssetSizeMismatchForInlineInstruments) != 0) &&
                     (IsInlineInstrument != false) )  )
            {
               // The duplicate check lets both end lists share one output without repeating a row.
               if(!oAssetRowIds.Contains(nRowId))
               {
                  oAssetRowIds.AddLast(nRowId);
               }
            }
         }
      }

      // ------------------------------------------------------
      // GetRelatedAssetsForLineMismatchCheck
      //
      private PnPRowIdArray GetRelatedAssetsForLineMismatchCheck(int nLineRowId)
      {
         // Builds the asset list for the size and spec check. End assets are limited to inline
         // assets and inline instruments by passing flags 2 | 4.
         PnPRowIdArray ppInlineAssetRowIds = GetRelatedInlineAssetsForLine(nLineRowId);
         PnPRowIdArray ppNozzleRowIds = GetRelatedNozzleAssetsForLine(nLineRowId);
         PnPRowIdArray ppAssetRowIds = GetRelatedEndAssetsForLine( nLineRowId, ((int)(CheckEndAssetSizeMismatch.eCheckEndAssetSizeMismatchForInlineAssets |
                                                                       CheckEndAssetSizeMismatch.eCheckEndAssetSizeMismatchForInlineInstruments)));
         PnPRowIdArray ppPipelineRelAssetRowIds = new PnPRowIdArray();
         // Inline assets are appended without a duplicate test. Nozzles and end assets are
         // appended only when not already present, so an inline asset that is also at an end
         // appears once.
         foreach (int nRowId in ppInlineAssetRowIds)
         {
            ppPipelineRelAssetRowIds.AddLast(nRowId);
         }
         foreach (int nRowId in ppNozzleRowIds)
         {
            if(!ppPipelineRelAssetRowIds.Contains(nRowId))
            {
               ppPipelineRelAssetRowIds.AddLast(nRowId);
            }
         }
         foreach (int nRowId in ppAssetRowIds)
         {
            if(!ppPipelineRelAssetRowIds.Contains(nRowId))
            {
               ppPipelineRelAssetRowIds.AddLast(nRowId);
            }
         }
         return ppPipelineRelAssetRowIds;
      }

      // ------------------------------------------------------
      // getAssetsWithAttachmentPoints
      //
      private PnPRowIdArray GetAssetsWithAttachmentPoints()
      {
         // Returns the row of every model-space Asset that has attachment points of its own or
         // through owned assets. GetAssetsWithoutAttachmentPoints returns the complement, so
         // together they cover every Asset in model space.
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;
         
         PnPRowIdArray oAssetRowIds = new PnPRowIdArray();
         using (Transaction oTransaction = tm.StartTransaction())
         {
            BlockTable oTable = (BlockTable)oTransaction.GetObject(m_oDatabase.BlockTableId, OpenMode.ForRead);
            BlockTableRecord oRecord = (BlockTableRecord)oTransaction.GetObject(oTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);

            // For each entity in model space...
            BlockTableRecordEnumerator enumer = oRecord.GetEnumerator();
            while (enumer.MoveNext())
            {
               DBObject oDBObject = oTransaction.GetObject(enumer.Current, OpenMode.ForRead);
               if (oDBObject is Asset) // for each asset, check
               {
                  Asset oAsset = oDBObject as Asset;
                  Point3dCollection oAttachmentPoints = oAsset.AttachmentPoints;
                  // Owned assets count too. For example, an asset with no points of its own but an
                  // owned asset with two points is included here.
                  int nOwnedAttachmentPoints = GetRelatedAttachmentPointsForAsset(dlm.MakeAcPpObjectId(oDBObject.Id)).Count;
                  
                  // Don't report asset if it doesn't have attachment points
                  if(oAttachmentPoints.Count != 0 || nOwnedAttachmentPoints != 0)
                  {
                     // The row is found from the model-space entry's id, which is the same object
                     // as oDBObject.
                     PpObjectId ppAssId = dlm.MakeAcPpObjectId(enumer.Current);
                     int nRowId = dlm.FindAcPpRowId(ppAssId);

                     oAssetRowIds.AddLast(nRowId);
                  }
               }
            }
            enumer.Dispose();
            oRecord.Dispose();
            oTable.Dispose();
         }
         return oAssetRowIds;
      }
      
      // ------------------------------------------------------
      // getAssetsWithoutAttachmentPoints
      //
      private PnPRowIdArray GetAssetsWithoutAttachmentPoints()
      {
         // Returns the row of every model-space Asset that has no attachment points, neither its
         // own nor on any owned asset.
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;
         
         PnPRowIdArray oAssetRowIds = new PnPRowIdArray();
         using (Transaction oTransaction = tm.StartTransaction())
         {
            BlockTable oTable = (BlockTable)oTransaction.GetObject(m_oDatabase.BlockTableId, OpenMode.ForRead);
            BlockTableRecord oRecord = (BlockTableRecord)oTransaction.GetObject(oTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);

            // For each entity in model space...
            BlockTableRecordEnumerator enumer = oRecord.GetEnumerator();
            while (enumer.MoveNext())
            {
               DBObject oDBObject = oTransaction.GetObject(enumer.Current, OpenMode.ForRead);
               if (oDBObject is Asset) // for each asset, check
               {
                  Asset oAsset = oDBObject as Asset;
                  Point3dCollection oAttachmentPoints = oAsset.AttachmentPoints;
                  int nOwnedAttachmentPoints = GetRelatedAttachmentPointsForAsset(dlm.MakeAcPpObjectId(oDBObject.Id)).Count;
                  
                  // Flag and report asset if it doesn't have attachment points
                  if(oAttachmentPoints.Count == 0 && nOwnedAttachmentPoints == 0)
                  {
                     // These rows feed validateAssetsWithoutAttachmentPointsConnections.
                     PpObjectId ppAssId = dlm.MakeAcPpObjectId(enumer.Current);
                     int nRowId = dlm.FindAcPpRowId(ppAssId);
                     oAssetRowIds.AddLast(nRowId);
                  }
               }
            }
            enumer.Dispose();
            oRecord.Dispose();
            oTable.Dispose();
         }
         return oAssetRowIds;
      }

      #region Connection Validation
      // ------------------------------------------------------
      // validateOrdinaryAssetConnection
      //
      internal bool validateOrdinaryAssetConnection(int nAssetRowId, bool bEquipOrNozzle, PnPRowIdArray connectedBlindFlangeRowIds)
      {
         // Reports an asset, unless its style's join type is None, when any of its attachment
         // points (own, owned, or leader anchor) lies on none of the lines in its LineSegmentIds.
         // For equipment and nozzles, a matching blind flange also counts. Returns true only when
         // an error was added.
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;
         
         PpObjectId ppAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nAssetRowId, m_oDatabase);
         // The list includes owned assets' points and the leader anchor, so all of them have to be
         // connected.
         List<PointData> listAttachPoints = GetAttachmentPointsFromAsset(ppAssetObjId, false, true);

         bool isConnected = true;
         using(Transaction oTransaction = tm.StartTransaction())
         {
            // Checking if the asset has join type none
            ObjectId assetDwgObjId = dlm.MakeAcDbObjectId(ppAssetObjId);
            Asset  oAsset = oTransaction.GetObject(assetDwgObjId, OpenMode.ForRead) as Asset;
            if(oAsset!=null)
            {
               AssetStyle assetStyle = oTransaction.GetObject(oAsset.StyleId, OpenMode.ForRead) as AssetStyle;             
               // An asset whose style has JoinType.None is not checked and gets no error. The
               // return value is false, as for a connected asset.
               if(assetStyle!=null && assetStyle.JoinType == JoinType.None)
                  return false;
            }

            // Lines come from the asset's own LineSegmentIds, unfiltered, and are read once and
            // reused for every point.
            ObjectIdCollection collectedlinksForAsset = GetRelatedLinesForAsset(nAssetRowId, false);

            foreach(PointData pt in listAttachPoints)
            {
               // A point passes when it lies on any of the asset's lines.
               bool Isfound = false;
               foreach (ObjectId linkObjId in collectedlinksForAsset)
               {
                  LineSegment linesegment = (LineSegment)oTransaction.GetObject(linkObjId, OpenMode.ForRead);
                  if (ValidationUtils.IsPointOnLineSegment(linesegment, pt.Point))
                  {
                     Isfound = true;
                     break;
                  }
               }

               // For equipment and nozzles, every blind flange in the drawing is tested against
               // the point, even when a line already matched it.
               if((bEquipOrNozzle))
               {
                  PnPRowIdArray oBlindFlangeRelatedRowIds = GetBlindFlangeRowIds();
                  foreach(int blindFlangeRowId in oBlindFlangeRelatedRowIds)
                  {
                     PpObjectId oPpBlindFlangeObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, blindFlangeRowId, m_oDatabase);
                     ObjectId oBlindFlangeObjId = dlm.MakeAcDbObjectId(oPpBlindFlangeObjId);
                     Asset blindFlange = (Asset) oTransaction.GetObject(oBlindFlangeObjId, OpenMode.ForRead);
                     if (blindFlange != null) {
                        // The blind flange's first attachment point is compared with a fuzzy
                        // equality. A flange on the point marks it connected.
                        Point3d ptAttach = blindFlange.AttachmentPoints[0];
                        Point3d ptAsset = pt.Point;
                     
                        if(ValidationUtils.FuzzyPointEqualTo(ptAttach,ptAsset)) {
                           Isfound = true;
                           // Since blind flange has only one attachment point
                           // we can break out most likely.
                           if (connectedBlindFlangeRowIds.Contains(blindFlangeRowId)) {
                              break;
                           }
                           connectedBlindFlangeRowIds.AddFirst(blindFlangeRowId); // add it to the front of the list
                           break;
                        }
                     }
                  }
               }
               // Connection is the AND over all points, so a single free point fails the asset. An
               // asset with no points passes.
               isConnected = (isConnected && Isfound);
            }

            // At most one error per asset, whatever the number of unconnected points.
            if(isConnected == false)
            {
               // add an issue to the issues collection
               DrawingErrorApparentConnection drawingError = new DrawingErrorApparentConnection(GetDrawingGuid());
               drawingError.ObjectId = ppAssetObjId;
               drawingError.DisplayName = GetAlternateDisplayName(drawingError);
               ErrorsAdd(drawingError);
               return true;  
            }
         }
         // Also reached by a connected asset.
         return false;
      }

      // ------------------------------------------------------
      // validateBreakerConnection
      //
      internal void validateBreakerConnection(int nAssetRowId, bool bPin)
      {
         // Reports a line breaker as an apparent connection when it has fewer related SegmentBreak
         // lines than required, or when its attachment points are not on those lines. Pins need
         // one related line and other breakers two.
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;
         PpObjectId ppAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nAssetRowId, m_oDatabase);
         List<PointData> listAttachPoints = GetAttachmentPointsFromAsset(ppAssetObjId, false, false);

         // Example: a non-pin breaker with a single SegmentBreak line never reaches the point
         // test, so isConnected stays false and an error is added.
         int nRelLinesCntCriteria = 2;
         if (bPin)
         {
            nRelLinesCntCriteria = 1;
         }

         using(Transaction oTransaction = tm.StartTransaction())
         {
            // Starting at false means a breaker with no attachment points is always reported.
            bool isConnected = false;
            
            PnPRowIdArray linkRowIds = GetRelatedLinesForBreaker(nAssetRowId);

            foreach(PointData pt in listAttachPoints)
            {
               // Check to see if any points are on the lines that it is required to check
               if(linkRowIds.Count >= nRelLinesCntCriteria)
               {
                  // A point passes only when it lies on every related line.
                  isConnected = true;
                  foreach (int linkRowId in linkRowIds)
                  {
                     PpObjectId linkObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, linkRowId, m_oDatabase);
                     ObjectId linkDwgObjId = dlm.MakeAcDbObjectId(linkObjId);
                     LineSegment linesegment = (LineSegment)oTransaction.GetObject(linkDwgObjId, OpenMode.ForRead);
                     //Just need to see if any points are on the other lines.
                     if (!ValidationUtils.IsPointOnLineSegment(linesegment, pt.Point))
                     {
                         isConnected = false;
                         break;
                     }
                  }
               }
            }

            // add an issue to the issues list if the connection test failed
            if(isConnected == false)
            {
               // add an issue to the issues collection
               DrawingErrorApparentConnection drawingError = new DrawingErrorApparentConnection(GetDrawingGuid());
               drawingError.ObjectId = ppAssetObjId;
               drawingError.DisplayName = GetAlternateDisplayName(drawingError);
               ErrorsAdd(drawingError);
            }
         }
      }

      // ------------------------------------------------------
      // validateConnectorConnection
      //
      internal void validateConnectorConnection(int nAssetRowId)
      {
         // Reports an off-page connector none of whose attachment points lies on any line related
         // through LineOffPageConnector. Owned assets' points are not included.
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;
         
         PpObjectId ppAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nAssetRowId, m_oDatabase);
         List<PointData> listAttachPoints = GetAttachmentPointsFromAsset(ppAssetObjId, false, false);

         using(Transaction oTransaction = tm.StartTransaction())
         {
            // Starting at false means a connector with no points, or with no related lines, is
            // reported.
            bool isConnected = false;

            PnPRowIdArray linkRowIds = GetRelatedLinesForConnector(nAssetRowId);
            
            foreach(PointData pt in listAttachPoints)
            {
               // Check to see if any points are on the lines that it is required to check
               foreach (int linkRowId in linkRowIds)
               {
                  PpObjectId linkObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, linkRowId, m_oDatabase);
                  ObjectId linkDwgObjId = dlm.MakeAcDbObjectId(linkObjId);
                  LineSegment linesegment = (LineSegment)oTransaction.GetObject(linkDwgObjId, OpenMode.ForRead);

                  //Just need to see if any points are on the other lines.
                  if (ValidationUtils.IsPointOnLineSegment(linesegment, pt.Point))
                  {
                     isConnected = true;
                     break;
                  }
               }
               if(isConnected)
               {
                  break;
               }
            }

            // add an issue to the issues list if the connection test failed
            if(isConnected == false)
            {
               // add an issue to the issues collection
               DrawingErrorApparentConnection drawingError = new DrawingErrorApparentConnection(GetDrawingGuid());
               drawingError.ObjectId = ppAssetObjId;
               drawingError.DisplayName = GetAlternateDisplayName(drawingError);
               ErrorsAdd(drawingError);
            }
         }
      }

      // ------------------------------------------------------
      // validateOrdinaryInstrumentConnection
      //
      internal void validateOrdinaryInstrumentConnection(int nAssetRowId)
      {
         // Reports an instrument none of whose attachment points (own, owned, or leader anchor)
         // lies on one of its lines of class SignalLines or PipeLines. One matching point is
         // enough.
         DataLinksManager dlm = GetDataLinksManager();
         PnPDatabase      oPnpDb = dlm.GetPnPDatabase();

         PpObjectId ppAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nAssetRowId, m_oDatabase);
         List<PointData> listAttachPoints = GetAttachmentPointsFromAsset(ppAssetObjId, false, true);

         TransactionManager tm = m_oDatabase.TransactionManager;
         
         using(Transaction oTransaction = tm.StartTransaction())
         {
            bool isConnected = false;

            ObjectIdCollection oLineCollection = GetRelatedLinesForAsset(nAssetRowId, false);

            // For each attach point of the instrument...
            foreach(PointData pt in listAttachPoints)
            {
               foreach (ObjectId linkObjId in oLineCollection)
               {
                  LineSegment linesegment = (LineSegment)oTransaction.GetObject(linkObjId, OpenMode.ForRead);

                  string strClassname               = linesegment.ClassName;
                  // Lines of other classes in the asset's LineSegmentIds are ignored for the test.
                  bool   IsApplicableLine           = oPnpDb.Tables[strClassname].IsKindOf("SignalLines") || 
                                                      oPnpDb.Tables[strClassname].IsKindOf("PipeLines");

                  if(IsApplicableLine)
                  {
                     // If any points intersect the line, the instrument is connected
                     if (ValidationUtils.IsPointOnLineSegment(linesegment, pt.Point))
                     {
                        isConnected = true;
                        break;
                     }
                  }
               }

               if(isConnected)
               {
                  break;
               }
            }

            // add an issue to the issues list if the connection test failed
            if(isConnected == false)
            {
               // add an issue to the issues collection
               DrawingErrorApparentConnection drawingError = new DrawingErrorApparentConnection(GetDrawingGuid());
               drawingError.ObjectId = ppAssetObjId;
               drawingError.DisplayName = GetAlternateDisplayName(drawingError);
               ErrorsAdd(drawingError);
            }
         }
      }

      // ------------------------------------------------------
      // validateControlValveConnection
      //
      internal void ValidateControlValveConnection(int nControlValveRowId, PnPRowIdArray connectedBlindFlangeRowIds)
      {
         // Control valves get the ordinary asset test with bEquipOrNozzle false, so blind flanges
         // are not considered and the shared list is not changed. The returned flag is discarded.
         validateOrdinaryAssetConnection(nControlValveRowId, false, connectedBlindFlangeRowIds);
      }

      // ------------------------------------------------------
      // validateReliefValvesConnection
      //
      internal void validateReliefValvesConnection(int nAssetRowId)
      {
         // Reports a relief valve when any of its attachment points (own, owned, or leader anchor)
         // lies on none of its lines. The loop stops at the first unconnected point, so there is
         // at most one error.
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;

         PpObjectId ppAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nAssetRowId, m_oDatabase);
         List<PointData> listAttachPoints = GetAttachmentPointsFromAsset(ppAssetObjId, false, true);

         using(Transaction oTransaction = tm.StartTransaction())
         {
            ObjectIdCollection oLinesegmentIds = GetRelatedLinesForAsset(nAssetRowId, false);

            foreach(PointData pt in listAttachPoints)
            {
               // Reset for each point, so every point needs a line of its own match.
               bool bConnect = false;
               foreach (ObjectId linkObjId in oLinesegmentIds)
               {
                  LineSegment linesegment = (LineSegment)oTransaction.GetObject(linkObjId, OpenMode.ForRead);
                  //Just need to see if any points are on the other lines.
                  if (ValidationUtils.IsPointOnLineSegment(linesegment, pt.Point))
                  {
                     bConnect = true;
                     break;
                  }
               }
               if(!bConnect)
               {
                  // add an issue to the issues collection
                  DrawingErrorApparentConnection drawingError = new DrawingErrorApparentConnection(GetDrawingGuid());
                  drawingError.ObjectId = ppAssetObjId;
                  drawingError.DisplayName = GetAlternateDisplayName(drawingError);
                  ErrorsAdd(drawingError);
                  break;
               }
            }
         }
      }
      
      // ------------------------------------------------------
      // validateAssetsWithAttachmentPointsConnections
      //
      #region connectionvalidation
      //connection validation
      internal void validateAssetsWithAttachmentPointsConnections(PnPRowIdArray connectedBlindFlangeRowIds)
      {
         // Sends each asset with attachment points to the connection test for its kind. Ordinary
         // equipment and nozzles may record touching blind flanges in connectedBlindFlangeRowIds,
         // which validateBlindFlange later reads.
         DataLinksManager dlm = GetDataLinksManager();
         PnPDatabase      oPnpDb = dlm.GetPnPDatabase();
         PnPRowIdArray oRowIds = GetAssetsWithAttachmentPoints();
         
         foreach(int nRowId in oRowIds)
         {
            PpObjectId ppAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nRowId, m_oDatabase);

            // store a message that rule is starting to analyze
            DrawingRuleItemNotify(CurrentValidationStatusText(dlm.MakeAcDbObjectId(ppAssetObjId)));

            String strClassname = dlm.GetObjectClassname(nRowId);
            // IsKindOf tests the class hierarchy, so the flags can overlap. The order of the if
            // chain below decides which test an asset gets.
            bool IsBreakers     = oPnpDb.Tables[strClassname].IsKindOf("LineBreakers");
            bool IsPin          = oPnpDb.Tables[strClassname].IsKindOf("Pins");
            bool IsConnectors   = oPnpDb.Tables[strClassname].IsKindOf("Connectors");
            bool IsInstruments  = oPnpDb.Tables[strClassname].IsKindOf("Instrumentation");
            bool IsReliefValves = oPnpDb.Tables[strClassname].IsKindOf("ReliefValves");
            bool IsControlValve = oPnpDb.Tables[strClassname].IsKindOf("ControlValve");
            bool IsActuator     = oPnpDb.Tables[strClassname].IsKindOf("Actuators");
            bool IsBlindFlange  = oPnpDb.Tables[strClassname].IsKindOf("BlindFlange");
            bool IsEquipment    = oPnpDb.Tables[strClassname].IsKindOf("Equipment") || oPnpDb.Tables[strClassname].IsKindOf("Nozzles");

            // Breakers are tested first, with the pin flag choosing one or two required lines. An
            // asset of a breaker class is never treated as a connector or an instrument.
            if(IsBreakers)
            {
               validateBreakerConnection(nRowId, IsPin);
            }
            else if(IsConnectors)
            {
               validateConnectorConnection(nRowId);
            }
            else if(IsInstruments)
            {
               if(IsControlValve)
               {
                  ValidateControlValveConnection(nRowId, connectedBlindFlangeRowIds);
               }
               else if(IsReliefValves)
               {
                  validateReliefValvesConnection(nRowId);
               }
               else
               {
                  validateOrdinaryInstrumentConnection(nRowId);
               }
            }
            else if ( IsActuator == false && IsBlindFlange == false)
            {
               // Actuators and blind flanges get no test here. Blind flanges are checked by
               // validateBlindFlange after this pass has filled the list.
               validateOrdinaryAssetConnection(nRowId, IsEquipment, connectedBlindFlangeRowIds);
            }
         }
      }

      // ------------------------------------------------------
      // validateBlindFlange
      //
      internal void validateBlindFlange(PnPRowIdArray connectedBlindFlangeRowIds)
      {
         // Reports a blind flange that has no pipeline at its start or end and was not recorded by
         // the equipment and nozzle test as sitting on an attachment point. The list has to be
         // filled by validateAssetsWithAttachmentPointsConnections first, or every free-standing
         // flange on equipment is reported.
         DataLinksManager dlm = GetDataLinksManager();
         PnPDatabase      oPnpDb = dlm.GetPnPDatabase();
         PnPRowIdArray oBlindFlangeRowIds = GetBlindFlangeRowIds();

         foreach(int nBlindFlangeRowId in oBlindFlangeRowIds)
         {
            PnPRowIdArray oLineStartRowIds = dlm.GetRelatedRowIds(R_LineStartAsset, Role_Asset, nBlindFlangeRowId, Role_Line);
            PnPRowIdArray oLineEndRowIds = dlm.GetRelatedRowIds(R_LineEndAsset, Role_Asset, nBlindFlangeRowId, Role_Line);

            // Only lines whose class is kind of PipeLines count. Signal lines at the flange are
            // ignored.
            PnPRowIdArray oPipeLineRowIds = new PnPRowIdArray();
            foreach(int nRowId in oLineStartRowIds)
            {
               String strClassname = dlm.GetObjectClassname(nRowId);
               bool IsApplicableLine = oPnpDb.Tables[strClassname].IsKindOf("PipeLines");

               if(IsApplicableLine)
               {
                  oPipeLineRowIds.AddLast(nRowId);
               }
            }

            foreach(int nRowId in oLineEndRowIds)
            {
               String strClassname = dlm.GetObjectClassname(nRowId);
               bool IsApplicableLine = oPnpDb.Tables[strClassname].IsKindOf("PipeLines");

               if(IsApplicableLine)
               {
                  oPipeLineRowIds.AddLast(nRowId);
               }
            }

            // Either a pipeline link or a recorded equipment contact is enough to avoid the error.
            if(oPipeLineRowIds.Count <= 0 && !connectedBlindFlangeRowIds.Contains(nBlindFlangeRowId))
            {
               PpObjectId ppBlindFlangeObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nBlindFlangeRowId, m_oDatabase);
               DrawingErrorApparentConnection drawingError = new DrawingErrorApparentConnection(GetDrawingGuid());
               drawingError.ObjectId = ppBlindFlangeObjId;
               drawingError.DisplayName = GetAlternateDisplayName(drawingError);
               ErrorsAdd(drawingError);
            }
         }
      }



      // ------------------------------------------------------
      // getBlindFlangeRowIds
      //
      private PnPRowIdArray GetBlindFlangeRowIds()
      {
         DataLinksManager dlm = GetDataLinksManager();
         // Only blind flange rows bound to this drawing.
         PnPRowIdArray oBlindFlangeRowIds = dlm.SelectAcPpRowIds(m_oDatabase, "BlindFlange");
         return oBlindFlangeRowIds;
      }

      // ------------------------------------------------------
      // validateGapSymbolAsset
      //
      internal void validateGapSymbolAsset(int nAssetRowId)
      {
         // A gap symbol counts as connected when its position lies on the first line in its
         // LineSegmentIds. If it has no lines, it counts as connected when any pipeline or signal
         // line carries an inline gap naming it as either gap symbol.
         bool isNotConnected = true;
         DataLinksManager dlm = GetDataLinksManager();
         TransactionManager tm = m_oDatabase.TransactionManager;

         PpObjectId ppAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nAssetRowId, m_oDatabase);
         ObjectId  oAssetObjId = dlm.MakeAcDbObjectId(ppAssetObjId);
         // An asset with no drawing object returns without an error.
         if(oAssetObjId.IsNull)
         {
            return;
         }
         PnPRowIdArray oRowIds = GetLineSegmentRowIds();
         using(Transaction oTransaction = tm.StartTransaction())
         {
            Asset gapSymbolAsset = (Asset)oTransaction.GetObject(oAssetObjId, OpenMode.ForRead);
            if (gapSymbolAsset != null) {
               // With lines present, only the first one is tested. The fallback search runs only
               // when the list is empty.
               if (gapSymbolAsset.LineSegmentIds.Count > 0) {
                  LineSegment oLine = (LineSegment)oTransaction.GetObject(gapSymbolAsset.LineSegmentIds[0], OpenMode.ForRead);
                  if (oLine != null && ValidationUtils.IsPointOnLineSegment(oLine, gapSymbolAsset.Position)) {
                     isNotConnected = false;
                  }
               } else {
                  // Search all the lines and look for gap objects that connect to this asset
                  foreach(int rid in oRowIds)
                  {
                     // Every pipeline and signal line in the drawing is opened, so the cost grows
                     // with the number of lines for each gap symbol.
                     PpObjectId ppRelatedObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, rid, m_oDatabase);
                     ObjectId acRelatedObjId = dlm.MakeAcDbObjectId(ppRelatedObjId);           
                     LineSegment oLine = (LineSegment)oTransaction.GetObject(acRelatedObjId, OpenMode.ForRead);
                     if (oLine != null) {
                        InlineGapLineSegmentLineObjectFilter filter = new InlineGapLineSegmentLineObjectFilter();
                        LineObjectCollection gapObjs = oLine.GetLineObjectCollection(filter);
                        foreach (LineObject lineObj in gapObjs) {
                           InlineGap inlineGap = lineObj as InlineGap;
                           if (inlineGap == null) {
                              continue;
                           }
                           // A match on either side of the gap is enough, and the search continues
                           // through the remaining lines without changing the result.
                           if ((inlineGap.GapSymbol1Id == oAssetObjId) ||
                              (inlineGap.GapSymbol2Id == oAssetObjId)) {
                              isNotConnected = false;
                           }
                        }
                     }
                  }
               }
            }
         }

         // add an issue to the issues list if the connection test failed
         if(isNotConnected)
         {
            // add an issue to the issues collection
            DrawingErrorApparentConnection drawingError = new DrawingErrorApparentConnection(GetDrawingGuid());
            drawingError.ObjectId = ppAssetObjId;
            drawingError.DisplayName = GetAlternateDisplayName(drawingError);
            ErrorsAdd(drawingError);
         }
      }

      // ------------------------------------------------------
      // validateAssetsWithoutAttachmentPointsConnections
      //
      internal void validateAssetsWithoutAttachmentPointsConnections()
      {
         // Checks the connection of each asset without attachment points, skipping those whose
         // style has JoinType.None. Gap symbols are delegated to validateGapSymbolAsset. Inline
         // instruments need a line that is not a pipeline, and every other asset needs at least
         // one pipeline.
         DataLinksManager dlm = GetDataLinksManager();
         PnPDatabase      oPnpDb = dlm.GetPnPDatabase();
         PnPRowIdArray oRowIds = GetAssetsWithoutAttachmentPoints();

         foreach(int nRowId in oRowIds)
        {
            PpObjectId ppAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, nRowId, m_oDatabase);

            // store a message that rule is starting to analyze
            DrawingRuleItemNotify(CurrentValidationStatusText(dlm.MakeAcDbObjectId(ppAssetObjId)));

            // If the asset's style has join type None, no tests are done for it.
            {
               // A separate short transaction reads only the style. continue leaves both the using
               // block and this iteration.
               TransactionManager tmAsset = m_oDatabase.TransactionManager;
               using (Transaction oTransactionAsset = tmAsset.StartTransaction()) {
                  ObjectId assetDwgId = dlm.MakeAcDbObjectId(ppAssetObjId);
                  Asset dynamicAsset = oTransactionAsset.GetObject(assetDwgId, OpenMode.ForRead) as Asset;
                  if (dynamicAsset != null) {
                     AssetStyle assetStyle = oTransactionAsset.GetObject(dynamicAsset.StyleId, OpenMode.ForRead) as AssetStyle;
                     if (assetStyle != null && assetStyle.JoinType == JoinType.None) {
                        continue;
                     }
                  }
               }
            }
            String strClassname = dlm.GetObjectClassname(nRowId);
            bool IsGap = oPnpDb.Tables[strClassname].IsKindOf("Gap");
            bool IsInlineInstruments = oPnpDb.Tables[strClassname].IsKindOf("InlineInstruments");

            // Get connected lines for the asset
            ObjectIdCollection connectedLines = GetRelatedLinesForAsset(nRowId, false);
            // Get connected pipelines for the asset
            ObjectIdCollection connectedPipelines = GetRelatedLinesForAsset(nRowId, true);

            // Set only by the instrument or pipeline rule below.
            bool hasError = false;

            if(IsGap)
            {
               validateGapSymbolAsset(nRowId);
            }
            else
            {
               if( IsInlineInstruments )
               {
                  // The unfiltered count minus the pipeline-only count gives the number of other
                  // lines. Example: 2 lines of which 2 are pipelines gives 0 and an error; 2 lines
                  // of which 1 is a pipeline gives 1 and no error.
                  if(connectedLines.Count - connectedPipelines.Count <= 0)
                     hasError = true;
               }
               else
               {
                  if(connectedPipelines.Count == 0)
                     hasError = true;
               }
               
               if(hasError)
               {
                  DrawingErrorApparentConnection drawingError = new DrawingErrorApparentConnection(GetDrawingGuid());
                  drawingError.ObjectId = ppAssetObjId;
                  drawingError.DisplayName = GetAlternateDisplayName(drawingError);
                  ErrorsAdd(drawingError);
               }
            }
         }
      }
      #endregion

      #region Direction Validation
      // ------------------------------------------------------
      // checkAssetFlowDirections
      //
      internal void checkAssetFlowDirections()
      {
         // For each asset with attachment points, infers an In, Out or unknown flow for each point
         // from the pipelines touching it. The asset is reported when two or more known directions
         // are all alike, or, for a flow-directed asset other than a reducer, when they contradict
         // the In/Out order of its own attachment points.
         DataLinksManager dlm = GetDataLinksManager();
         PnPDatabase      oPnpDb = dlm.GetPnPDatabase();

         PnPRowIdArray assetList = GetAssetsWithAttachmentPoints();
         foreach (int assetRowId in assetList)
         {
            // store a message that rule is starting to analyze
            DrawingRuleItemNotify(string.Empty);

            // Find the connected pipelines for this asset
            ObjectIdCollection connectedLines = GetRelatedLinesForAsset(assetRowId, true);

            // connectedLines holds only pipelines, so signal lines never affect this check.
            PpObjectId assetPpObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, assetRowId, m_oDatabase);
            PnPRow oRow = oPnpDb.GetRow(assetRowId);
            bool bHasFlowDirection = false;

            // Look at the table for the element and check if it is marked as having a flow direction
            string strHasFlowDir = oRow.Table.GetTableAttributeValue("HasFlowDirection");
            // The asset's table attribute HasFlowDirection must equal "true", ignoring case. Any
            // other value, or none, means no declared direction.
            if (!String.IsNullOrEmpty(strHasFlowDir) && strHasFlowDir.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
               bHasFlowDirection = true;
            }
            else
            {
               bHasFlowDirection = false;
            }

            // store a message that rule is starting to analyze
            ObjectId drawingObjId = dlm.MakeAcDbObjectId(assetPpObjId);
            DrawingRuleItemNotify(CurrentValidationStatusText(drawingObjId));

            // Get the attachment points for the asset
            List<PointData> attachmentPointList = GetAttachmentPointsFromAsset(assetPpObjId, bHasFlowDirection);
            // With a declared direction, GetAttachmentPointsFromAsset throws unless there are
            // exactly two points. Without one, every point is unknown, and fewer than two points
            // cannot show both an inlet and an outlet.
            if (attachmentPointList.Count < 2)
            {
               // If there aren't at least two attachment points
               // then this device doesn't have enough attachments
               // to really have an inlet and outlet
               continue;
            }

            // If the asset is an offpage then we don't check the flow directions
            TransactionManager tmOffPage = m_oDatabase.TransactionManager;
            // Off-page assets are skipped after the attachment points were read. The transaction
            // only identifies the object's type.
            using (Transaction oTransactionOffPage = tmOffPage.StartTransaction()) {
               DynamicOffPage aOffPage = oTransactionOffPage.GetObject(dlm.MakeAcDbObjectId(assetPpObjId), OpenMode.ForRead) as DynamicOffPage;
               if (aOffPage != null) {
                  continue;
               }
            }
            // Build a list of matching point and line end point pairs for the assets attachment points.
            // We will be looking at these closely below
            // to see if any of the (input,output) flow direction attribute values
            // correctly correspond with the actual (input, output)
            // relationship of the line direction direction to the attachment point
            List<PointData.FlowDirection> pointFlowList = new List<PointData.FlowDirection>();
            // Remembers the last line that matched through the on-line branch, so the endpoint
            // tests are not applied again to that same line for later points.
            ObjectId previousLineObjId = ObjectId.Null;
            // Store flow information to compare amongst all points
            for (int i = 0; i < attachmentPointList.Count; i++)
            {
               pointFlowList.Add(PointData.FlowDirection.kUnknown);
               PointData currPoint = attachmentPointList[i];

               foreach (ObjectId linkDrawingObjId in connectedLines)
               {
                  bool isInLine = false;
                  // An asset that is inline on this line is not judged by the line's endpoints,
                  // only by its position along the line.
                  int nLineRowId = dlm.FindAcPpRowId(linkDrawingObjId);
                  PnPRowIdArray assetInlineRowIds = GetRelatedInlineAssetsForLine(nLineRowId);
                  if (assetInlineRowIds.Contains(assetRowId)) {
                     isInLine = true;
                  }

                  TransactionManager tm = m_oDatabase.TransactionManager;
                  using(Transaction oTransaction = tm.StartTransaction())
                  {
                     LineSegment oLine = (LineSegment)oTransaction.GetObject(linkDrawingObjId, OpenMode.ForRead);
                     // Check that the attach point is on the Line segment (ie within fuzz Tol) vs. Asset attachment point.
                     if (!isInLine && previousLineObjId != linkDrawingObjId && ValidationUtils.FuzzyPointEqualTo(oLine.StartPoint, currPoint.Point))
                     {
                        // The line starts at the point, so flow leaves the asset into the line and
                        // the point is an outlet. When several lines match a point, the last one
                        // decides.
                        pointFlowList[i] = PointData.FlowDirection.kOut;
                     }
                     else if (!isInLine && previousLineObjId != linkDrawingObjId && ValidationUtils.FuzzyPointEqualTo(oLine.EndPoint, currPoint.Point))
                     {
                        // Line is flowing to the asset attach point.
                        pointFlowList[i] = PointData.FlowDirection.kIn;
                     }
                     else if (ValidationUtils.IsPointOnLineSegment(oLine, currPoint.Point))
                     {
                        // The Asset attach point is on a line that is known to have a real flow direction
                        // among the attachment points. (ie check is bypassed if no flow direction).
                        previousLineObjId = linkDrawingObjId;
                        // On a line that passes through the asset, the attachment point nearest
                        // the start of the first segment holding any of them is the inlet, and any
                        // other point on the line is the outlet. Example: points at x=2 and x=4 on
                        // a line from x=0 to x=10 give In at 2 and Out at 4.
                        Point3d firstAttachJoinPt = GetFirstAttachmentPointOnLine(oLine, attachmentPointList);
                        if (ValidationUtils.FuzzyPointEqualTo(firstAttachJoinPt, currPoint.Point))
                        {
                           pointFlowList[i] = PointData.FlowDirection.kIn;
                        }
                        else
                        {
                           pointFlowList[i] = PointData.FlowDirection.kOut;
                        }
                     }
                  }
               }
            }

            // Unknown entries are ignored. numFlowDirSet counts the known ones up to the first
            // change of direction.
            bool hasInAndOut = false;
            // Unknown is the starting value, so the first known direction is never counted as a
            // change of direction.
            PointData.FlowDirection prevFlowVal = PointData.FlowDirection.kUnknown;
            // Check flowing PipeLine's Connector directions.
            // Check that all In/Out directions match up from pair of points.
            int numFlowDirSet = 0;
            foreach (PointData.FlowDirection pointFlow in pointFlowList)
            {
               if(pointFlow != PointData.FlowDirection.kUnknown) numFlowDirSet++;
               // Example: [Out, unknown, Out] has two known values and no change, so it is a
               // conflict; [In, Out] is not.
               if (pointFlow != prevFlowVal &&
                   prevFlowVal != PointData.FlowDirection.kUnknown &&
                   pointFlow != PointData.FlowDirection.kUnknown)
               {
                  // The known directions hold both an In and an Out, so the flow
                  // passes through the asset.
                  hasInAndOut = true;
                  break;
               }
               if(pointFlow != PointData.FlowDirection.kUnknown)
                prevFlowVal = pointFlow;
            }
            // Check that the in/out flow directions match the asset's own directions, except for reducers
            string classname = dlm.GetObjectClassname(assetRowId);
            bool isReducer = oPnpDb.Tables[classname].IsKindOf("Reducers");
            bool hasOwnDirectionConflict = false;
            // Reducers are exempt from comparing with their own declared directions.
            if(bHasFlowDirection && !isReducer)
            {
               bool first = false;
               bool second = false;
               // Only the first two points are compared. An unknown computed value never
               // conflicts. Example: computed [Out, In] against declared [In, Out] is a conflict.
               if(pointFlowList[0] != PointData.FlowDirection.kUnknown && pointFlowList[0] != attachmentPointList[0].Direction )
               {
                  first = true;
               }
               if(pointFlowList[1] != PointData.FlowDirection.kUnknown && pointFlowList[1] != attachmentPointList[1].Direction)
               {
                  second = true;
               }
               hasOwnDirectionConflict = (first || second);
            }

            // A single known direction is not enough for a conflict, so an asset fed from one side
            // only is not reported by the first test.
            if ((numFlowDirSet > 1 && hasInAndOut != true) || (hasOwnDirectionConflict))

            {
               // add an issue to the issues collection
               DrawingErrorFlowDirectionConflict drawingError  = new DrawingErrorFlowDirectionConflict(GetDrawingGuid());
               drawingError.ObjectId = assetPpObjId;
               // Every connected pipeline is listed as an issue object, while the display name
               // still comes from the asset.
               foreach (ObjectId linkDrawingObjId in connectedLines)
               {
                  drawingError.IssueObjectIds.AddLast(dlm.MakeAcPpObjectId(linkDrawingObjId));
               }
               drawingError.DisplayName = GetAlternateDisplayName(drawingError);
               ErrorsAdd(drawingError);
            }
         }
      }

      // ------------------------------------------------------
      // GetFirstAttachmentPointOnLine
      //
      private Point3d GetFirstAttachmentPointOnLine(LineSegment oLine, List<PointData> oAttachmentPointList)
      {
         // Tolerance(equalVector, equalPoint): points within 0.1 count as on a segment. The 1e-12
         // applies to vector comparisons.
         Tolerance t = new Tolerance(1e-12, 0.1);
         Point3dCollection lineVertices = oLine.Vertices;

         // search for the first vertex with respect to the starting attachment point
         double smallestDist = -1;
         Point3d closestPoint = Point3d.Origin;

         // Loop through all the line attachment
         // points to see if there is a place on
         // the line that an attachment point
         // on the asset can be plugged into.
         // We need to look on each segment on a linesegment that
         // has more than 2 points
         for (int i = 1; i < lineVertices.Count; i++)
         {
            // Segments are tried from the line's first vertex onward, and the search ends at the
            // first segment that holds any attachment point.
            Point3dCollection tempPoints = new Point3dCollection();
            tempPoints.Add(lineVertices[i-1]);
            tempPoints.Add(lineVertices[i]);
            int countOnCurve = 0;

            foreach (PointData attPt in oAttachmentPointList)
            {
               PolylineCurve3d polycurve = new PolylineCurve3d(tempPoints);
               if (polycurve.IsOn(attPt.Point, t))
               {
                  countOnCurve++;
                  double curDist = attPt.Point.DistanceTo(tempPoints[0]);
                  if (curDist < smallestDist || smallestDist == -1)
                  {
                     smallestDist = curDist;
                     closestPoint = attPt.Point;
                  }
               }
            }
            // Within that segment the point nearest its first vertex is kept. Example: for
            // vertices (0,0),(10,0),(10,10) and points (10,6) and (10,2), the second segment holds
            // both and (10,2) is returned. If no segment holds a point, Point3d.Origin is
            // returned.
            if (countOnCurve > 0)
               break;
         }
         return closestPoint;
      }

      //calls the predicate for each completely owned asset of the owner
      private bool ForEachOwnedAsset(Transaction trans, PpObjectId ownerPpObjId, OpenMode ownedOpenMode, Predicate<Asset> predicate)
      {
         // Calls the predicate for each asset owned through AssetOwnership, in relationship order,
         // opening each one in the given transaction. It stops at the first false and returns it,
         // or returns true when every call was true or there are no owned assets.
         bool bContinue = true;
         DataLinksManager dlm = GetDataLinksManager();

         int nAssetRowId = dlm.FindAcPpRowId(ownerPpObjId);
         PnPRowIdArray ownRowIds = dlm.GetRelatedRowIds("AssetOwnership", "Owner", nAssetRowId, "Owned");                  

         foreach (int rowId in ownRowIds)
         {
            PpObjectId ppOwnedAssetObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, rowId, m_oDatabase);
            ObjectId acOwnedAssetObjId = dlm.MakeAcDbObjectId(ppOwnedAssetObjId);

            Asset ownedAsset = trans.GetObject(acOwnedAssetObjId, ownedOpenMode) as Asset;

            // The owned object is cast with as, so a non-Asset reaches the predicate as null.
            bContinue = predicate(ownedAsset);
            if (!bContinue) {
               break;
            }
         }
         return bContinue;
      }

      // ------------------------------------------------------
      // getAttachmentPointsFromAsset
      //
      private List<PointData> GetAttachmentPointsFromAsset(PpObjectId oAssetObjId, bool bHasFlowDirection)
      {
         // Always includes owned assets' attachment points.
         return GetAttachmentPointsFromAsset(oAssetObjId, bHasFlowDirection, true);
      }

      // ------------------------------------------------------
      // getAttachmentPointsFromAsset
      //
      private List<PointData> GetAttachmentPointsFromAsset(PpObjectId oAssetObjId, bool bHasFlowDirection, bool bGetRelatedPoints)
      {
         // Builds the asset's list of attachment points in a fixed order: the leader anchor if
         // any, then each owned asset's points, then the owner's own points. An owner point that
         // sits exactly at an owned asset's position is dropped. With bHasFlowDirection the first
         // point is marked In and the second Out; otherwise all are unknown.
         DataLinksManager dlm = GetDataLinksManager();
         ObjectId acAssetObjId = dlm.MakeAcDbObjectId(oAssetObjId);
         TransactionManager tm = m_oDatabase.TransactionManager;

         List<PointData> attachPointList = new List<PointData>();
         using (Transaction oTransaction = tm.StartTransaction())
         {
            Asset oAsset = (Asset)oTransaction.GetObject(acAssetObjId, OpenMode.ForRead);

            Point3dCollection oAttachmentPoints = new Point3dCollection();
            Point3dCollection ownerAvailablePoints = oAsset.AttachmentPoints;

            // The leader anchor comes first, so for a flow-directed asset with a leader the anchor
            // becomes the In point.
            if (oAsset.HasLeaderLine) {
               oAttachmentPoints.Add(oAsset.GetLeaderLineAnchorPoint());
            }

            if (bGetRelatedPoints) {
               ForEachOwnedAsset(oTransaction, oAssetObjId, OpenMode.ForRead, delegate(Asset ownedAsset) {
                  Point3dCollection availablePoints = ownedAsset.AttachmentPoints;
                  if (availablePoints.Count == 0) {
                     return true;
                  }
                  Point3d ownedPos = ownedAsset.Position;
                  // The owner point at the owned asset's position is replaced by that asset's own
                  // points. Example: owner points [A, B, C] with an owned asset at B holding [P,
                  // Q] give [P, Q, A, C].
                  int index = ownerAvailablePoints.IndexOf(ownedPos);
                  if (index >= 0) {
                     ownerAvailablePoints.RemoveAt(index);
                  }
                  foreach (Point3d ownedPt in availablePoints) {
                     oAttachmentPoints.Add(ownedPt);
                  }
                  return true;
               });
            }

            // The owner's remaining points follow all owned points.
            foreach (Point3d availablePoint in ownerAvailablePoints) {
               oAttachmentPoints.Add(availablePoint);
            }

            if(bHasFlowDirection)
            {
               
               // A flow-directed asset needs exactly two points in total. Any other count throws
               // WrongObjectType to the caller.
               if (oAttachmentPoints.Count != 2)
               {
                  throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.WrongObjectType);
               }
               // Attachment order defines the declared direction: the first point is the inlet and
               // the second the outlet.
               attachPointList.Add(new PointData(oAttachmentPoints[0], PointData.FlowDirection.kIn, oAssetObjId));
               attachPointList.Add(new PointData(oAttachmentPoints[1], PointData.FlowDirection.kOut, oAssetObjId));
            }
            else
            {
               foreach (Point3d attachPoint in oAttachmentPoints)
               {
                  attachPointList.Add(new PointData(attachPoint, PointData.FlowDirection.kUnknown, oAssetObjId));
               }
            }
         }
         return attachPointList;
      }

      // ------------------------------------------------------
      // checkLineFlowDirections
      //
      // Collects the points of interest of all pipelines and signal lines,
      // grouped by point, and checks the flow directions at each point.
      //
      internal void checkLineFlowDirections()
      {
         // Groups the start and end points of every pipeline and signal line by position, with
         // pipelines and signal lines kept apart. Each group is then checked for flow meeting
         // head-on or tail-on.
         DataLinksManager dlm = GetDataLinksManager();
         PnPRowIdArray rowIds = GetLineSegmentRowIds();
         PnPDatabase      oPnpDb = dlm.GetPnPDatabase();

         // The dictionaries are keyed by the Point3d value, so points that differ only slightly
         // fall into separate groups.
         Dictionary<Point3d, LinkedList<PointData>> pointsOfInterest = new Dictionary<Point3d, LinkedList<PointData>>();
         Dictionary<Point3d, LinkedList<PointData>> pointsOfInterestSignalLine = new Dictionary<Point3d, LinkedList<PointData>>();

         foreach (int rowId in rowIds)
         {
            PpObjectId ppObjId = ValidationUtils.GetPpObjectIdFromRowid(dlm, rowId, m_oDatabase);
            ObjectId linkDrawingObjId = dlm.MakeAcDbObjectId(ppObjId);
            
            // store a message that rule is starting to analyze
            DrawingRuleItemNotify(CurrentValidationStatusText(linkDrawingObjId));

            TransactionManager tm = m_oDatabase.TransactionManager;
            using(Transaction oTransaction = tm.StartTransaction())
            {
               LineSegment oLine = oTransaction.GetObject(linkDrawingObjId, OpenMode.ForRead) as LineSegment;

               String strClassname = oLine.ClassName;
               // Signal line points go to their own dictionary, so a signal line ending on a
               // pipeline point never conflicts with it.
               bool IsSignalLine = oPnpDb.Tables[strClassname].IsKindOf("SignalLines");

               // A list which will collect all distinct points of interest to test off conflicting directions for.
               LinkedList<PointData> pointDataList = GetPointsOfInterest(oLine, ppObjId);

               foreach(PointData pd in pointDataList)
               {
                  LinkedList<PointData> pointData = null;
                  if(IsSignalLine)
                  {
                     if (!pointsOfInterestSignalLine.ContainsKey(pd.Point))
                     {
                        // If pointsOfInterest doesn't contain any pointData, then create list and add it.
                        pointData = new LinkedList<PointData>();
                        pointsOfInterestSignalLine[pd.Point] = pointData;
                     }
                     else
                     {
                        //There is already pointData here. Use the lists already there to add to...
                        pointData = pointsOfInterestSignalLine[pd.Point];
                     }
                     pointData.AddLast(pd);
                  }
                  else
                  {
                     if (!pointsOfInterest.ContainsKey(pd.Point))
                     {
                        // If pointsOfInterest doesn't contain any pointData, then create list and add it.
                        pointData = new LinkedList<PointData>();
                        pointsOfInterest[pd.Point] = pointData;
                     }
                     else
                     {
                        //There is already pointData here. Use the lists already there to add to...
                        pointData = pointsOfInterest[pd.Point];
                     }
                     pointData.AddLast(pd);
                  }
               }
            }
         }
         // Check flow direction conflicts for pipelines
         DisplayFlowDirectionConflicts(pointsOfInterest);
         // Check flow direction conflicts for Signallines
         DisplayFlowDirectionConflicts(pointsOfInterestSignalLine);
      }

      // ------------------------------------------------------
      // DisplayFlowDirectionConflicts
      //
      internal void DisplayFlowDirectionConflicts(Dictionary<Point3d, LinkedList<PointData>> oPointsOfInterest)
      {
         //Iterate through each line with the entire flow info that we expect to have is in the collection
         //use that to check the flow direction of the lines.
         foreach (KeyValuePair<Point3d, LinkedList<PointData>> pointsOfInterest in oPointsOfInterest)
         {
            // Reports each group of more than one entry whose directions are all the same.
            // Example: two lines both starting at one point give [Out, Out] and an error; a single
            // free line end gives no error.
            bool hasInAndOut = false;
            PointData.FlowDirection prevFlowVal = PointData.FlowDirection.kUnknown;
            // A group has both directions as soon as one differs from the one before it. For
            // example In, In, Out has them at the third entry, while In, In is a conflict.
            foreach (PointData pointFlow in pointsOfInterest.Value)
            {
               if (prevFlowVal != PointData.FlowDirection.kUnknown &&
                   pointFlow.Direction != prevFlowVal)
               {
                  // The group holds both an In and an Out, so the flow passes
                  // through this point.
                  hasInAndOut = true;
                  break;
               }
               prevFlowVal = pointFlow.Direction;
            }

            // The error is placed at the shared point and lists the object of every entry in the
            // group, one per entry.
            if (!hasInAndOut && pointsOfInterest.Value.Count > 1)
            {
               // only report if there is some conflict in flow direction,
               // and if the conflict is valid.
               // (ie there is more than 1 item in the collection)
               DrawingErrorFlowDirectionConflict drawingError = new DrawingErrorFlowDirectionConflict(GetDrawingGuid());
               drawingError.Point = pointsOfInterest.Key;
               foreach (PointData pd in pointsOfInterest.Value)
               {
                  drawingError.IssueObjectIds.AddLast(pd.ObjectId);
               }
               drawingError.DisplayName = GetAlternateDisplayName(drawingError);
               ErrorsAdd(drawingError);
            }
         }
      }

      // ------------------------------------------------------
      // getPointsOfInterest
      //
      //Gets the points of interest of a line segment
      private LinkedList<PointData> GetPointsOfInterest(LineSegment oLine, PpObjectId oPpObjId)
      {
         // Produces the points a line contributes to flow checking: its start as Out and its end
         // as In. An endpoint that joins into the middle of another line also gets both an In and
         // an Out.
         TransactionManager tm = m_oDatabase.TransactionManager;

         LinkedList<PointData> pointsOfInterest = new LinkedList<PointData>();
         PointData pd = null;

         // Because a start is Out and an end is In, one line ending where the next starts gives
         // [In, Out] at that point, which passes.
         pd = new PointData(oLine.StartPoint, PointData.FlowDirection.kOut, oPpObjId);
         pointsOfInterest.AddLast(pd);
         pd = new PointData(oLine.EndPoint, PointData.FlowDirection.kIn, oPpObjId);
         pointsOfInterest.AddLast(pd);
         
         //Check the endline objects at the start and end points of the line. If the joined
         //line does not start or end there, the point gets both an in and an out flow.
         EndlineLineSegmentLineObjectFilter endlineFilter = new EndlineLineSegmentLineObjectFilter();
         LineObjectCollection endLineObjCol = oLine.GetLineObjectCollection(endlineFilter);
         using(Transaction oTransaction = tm.StartTransaction())
         {
            foreach (LineObject lineObj in endLineObjCol)
            {
               LineSegment linksegment = oTransaction.GetObject(lineObj.ObjectId, OpenMode.ForRead) as LineSegment;
               if (linksegment == null)
                  continue;

               // Example: a branch starting partway along a header has an endline object at its
               // start whose joined line neither starts nor ends there. The branch therefore adds
               // In and Out, and that point passes.
               if (lineObj.Position == oLine.StartPoint)
               {
                  if (linksegment.StartPoint != oLine.StartPoint && linksegment.EndPoint != oLine.StartPoint)
                  {
                     pd = new PointData(oLine.StartPoint, PointData.FlowDirection.kIn, oPpObjId);
                     pointsOfInterest.AddLast(pd);
                     pd = new PointData(oLine.StartPoint, PointData.FlowDirection.kOut, oPpObjId);
                     pointsOfInterest.AddLast(pd);
                  }
               }
               else if (lineObj.Position == oLine.EndPoint)
               {
                  if (linksegment.StartPoint != oLine.EndPoint && linksegment.EndPoint != oLine.EndPoint)
                  {
                     pd = new PointData(oLine.EndPoint, PointData.FlowDirection.kIn, oPpObjId);
                     pointsOfInterest.AddLast(pd);
                     pd = new PointData(oLine.EndPoint, PointData.FlowDirection.kOut, oPpObjId);
                     pointsOfInterest.AddLast(pd);
                  }
               }
            }
         }
         return pointsOfInterest;
      }
      #endregion

      #endregion

#endregion

#region String utility methods

#region current validation status text

      // ------------------------------------------------------
      private string CurrentValidationStatusText(ObjectId objId)
      {
         // Builds the progress text "class, tag" for line segments, assets and off-page objects,
         // using the project's localized class name when the string table has one. Any other type
         // gives an empty string.
         PlantProject plant = PlantApplication.CurrentProject;
         AppStringTableReader stringReader = null;
         if (plant != null) {
            stringReader = plant.GetStringTableReader();
         }

         TransactionManager tm = m_oDatabase.TransactionManager;
         using (Transaction trans = tm.StartTransaction())
         {
            Entity drawingEnt = trans.GetObject(objId, OpenMode.ForRead) as Entity;
            Type type = drawingEnt.GetType();
            string strText = String.Empty;

            // Matching uses the exact runtime type name, so a subclass with a different type name
            // falls to the default case and gets empty text.
            switch (type.Name.ToLower())
            {
               case "linesegment":
                  {
                     LineSegment line = drawingEnt as LineSegment;
                     string lineClassName = String.Empty;
                     // Falls back to the raw ClassName when there is no project, no localized
                     // entry, or an empty one.
                     if ((stringReader == null) || !stringReader.FindLocalizedString(AppStringTableReader.StringTableType.User, line.ClassName, ref lineClassName) || String.IsNullOrEmpty(lineClassName)) {
                        lineClassName = line.ClassName;
                     }
                     strText = String.Format(LocalResources.IDS_PROCESS_DLG_CURRENT_STATUS_PROMPT_FOR_PNID, lineClassName, line.TagValue);
                     break;
                  }
               case "asset":
                  {
                     Asset ass = drawingEnt as Asset;
                     string assetKindOfName = String.Empty;
                     if ((stringReader == null) || !stringReader.FindLocalizedString(AppStringTableReader.StringTableType.User, ass.ClassName, ref assetKindOfName) || String.IsNullOrEmpty(assetKindOfName)) {
                        assetKindOfName = ass.ClassName;
                     }
                     strText = String.Format(LocalResources.IDS_PROCESS_DLG_CURRENT_STATUS_PROMPT_FOR_PNID, assetKindOfName, ass.TagValue);
                     break;
                  }
               case "offpage":
                  {
                     OffPage off = drawingEnt as OffPage;
                     string offpageKindOfName = String.Empty;
                     if ((stringReader == null) || !stringReader.FindLocalizedString(AppStringTableReader.StringTableType.User, off.ClassName, ref offpageKindOfName) || String.IsNullOrEmpty(offpageKindOfName)) {
                        offpageKindOfName = off.ClassName;
                     }
                     strText = String.Format(LocalResources.IDS_PROCESS_DLG_CURRENT_STATUS_PROMPT_FOR_PNID, offpageKindOfName, off.TagValue);
                     break;
                  }
               // Other entity types produce no text, but the manager is still notified.
               default:
                  break;
            }
            return strText;
         }
      }
   
      // ------------------------------------------------------
      // DrawingRuleItemNotify - for progress bar
      //
      private void DrawingRuleItemNotify(string text)
      {
         // Every progress update is tagged with this engine's database and rule.
         m_vmgr.DrawingRuleItemNotify(m_oDatabase, m_rule, text);
      }
#endregion

      #region database error mechanisms
      // ------------------------------------------------------
      private void ErrorsAdd(IAcPpDrawingValidationError error)
      {
         // Errors are appended without a duplicate test, so running the same check twice reports
         // each problem twice.
         m_vmgr.Errors.Add(error);
      }

      #endregion

      // ------------------------------------------------------
      // GetDataLinksManager
      //
      private DataLinksManager GetDataLinksManager()
      {
         // May return null when the owning project was not loaded at construction.
         return m_dlm;
      }

      // ------------------------------------------------------
      // GetDrawingGuid
      //
      private string GetDrawingGuid()
      {
         // The same GUID that located m_ppdwg. Every error records it as its drawing.
         return m_oDatabase.FingerprintGuid;
      }

      // ------------------------------------------------------
      // GetAlternateDisplayName
      //
      private string GetAlternateDisplayName(DrawingError de)
      {
         // Builds a comma-separated name from the Tag of the error's main object, or from all its
         // issue objects when no main object is set. An untagged object is named by its localized
         // class. Returns the existing DisplayName when no object yields a name.
         LinkedList<PpObjectId> issueObjectIds = de.IssueObjectIds;
         PpObjectId objId = de.ObjectId;
         string drawingErrorDisplayname = de.DisplayName;

         LinkedList<PpObjectId> targetIssueId = null;
         // With a main object only that object is named. Issue objects are used only for errors
         // such as the line flow conflicts, which have no main object.
         if (objId.IsNull) {
            targetIssueId = new LinkedList<PpObjectId>(issueObjectIds);
         }
         else {
            targetIssueId = new LinkedList<PpObjectId>();
            targetIssueId.AddLast(objId);
         }

        if (targetIssueId.Count == 0) {
           return drawingErrorDisplayname;
        }
        
        // Indexes 0 to 2 of the result are Tag, PnPClassName and ClassName. The code below relies
        // on that order.
        StringCollection names = new StringCollection();
        names.Add("Tag");
        names.Add("PnPClassName");
        names.Add("ClassName");

        Project ppProject = m_ppdwg.OwnerProject;
        DataLinksManager dlm = ppProject.DataLinksManager;
        PlantProject plantProject = ppProject.OwnerPlantProject;

        StringCollection displaynameSC = new StringCollection();
        foreach (PpObjectId ppObjId in targetIssueId)
        {
           StringCollection names_result;
           // An object whose properties cannot be read is skipped rather than ending the error
           // report.
           try {
              names_result = dlm.GetProperties(ppObjId, names, true);
           } catch (System.Exception) {
              continue;
           }
           if (names_result.Count >= 1) {
              // A tag is used only when TagIsOkay accepts it. A tag made only of "?" parts falls
              // through to the class name.
              if (!String.IsNullOrEmpty(names_result[0]) && TagIsOkay(names_result[0])) {
                 displaynameSC.Add(names_result[0]);
              } else if (names_result.Count >= 2) {
                 string localizedClassName = String.Empty;
                 string classname = String.Empty;
                 // The fallback prefers ClassName and uses PnPClassName only when ClassName is
                 // missing or empty.
                 if ((names_result.Count > 2) && (!String.IsNullOrEmpty(names_result[2]))) {
                    classname = names_result[2];
                 } else {
                    classname = names_result[1];
                 }

                 try {
                    if (plantProject != null) {
                       AppStringTableReader stringReader = plantProject.GetStringTableReader();
                       if (stringReader != null) {
                          // Localization looks up PnPClassName. Any exception from the string
                          // table is swallowed and leaves the fallback in place.
                          stringReader.FindLocalizedString(AppStringTableReader.StringTableType.User, names_result[1], ref localizedClassName);
                       }
                    }
                 } catch {}

                 if (String.IsNullOrEmpty(localizedClassName)) {
                    localizedClassName = classname;
                 }
                 
                 displaynameSC.Add(String.Format(LocalResources.IDS_UNLABELED_CLASS, localizedClassName));
              }
           }
        }

        // Example: issue objects tagged "P-101" and "?-?" give "P-101" followed by the
        // unlabeled-class text for the second object, joined with ", ".
        if (displaynameSC.Count > 0)
        {
           string[] displayname_dim = new string[displaynameSC.Count];
           displaynameSC.CopyTo(displayname_dim, 0);
           drawingErrorDisplayname = String.Join(", ", displayname_dim);
        }
        return drawingErrorDisplayname;
      }

      /// <summary>
      /// Accepts a tag unless every '-'-separated part is exactly "?". Example: "?-?" is rejected,
      /// while "?-12" and "P-101" are accepted.
      /// </summary>
      private static bool TagIsOkay(string value)
      {

         if (value == null) {
            return false;
         }

         string[] parts = value.Split(new char[] {'-'});
         if (parts == null) {
            return false;
         }

         // A part with any other text, an empty part included, accepts the whole tag.
         foreach (string part in parts) {
            if (part != "?") {
               return true;
            }
         }
         return false;
      }

#endregion
   }
   
}

#region Line Object Filters

#region LineSegmentLineObjectFilter (Base)
/// <summary>
/// Line object filter that accepts only line objects that are line segments. The endline filter
/// below derives from it.
/// </summary>
class LineSegmentLineObjectFilter : LineObjectFilter
{
   public override bool OnLineObject(LineObject lineObject)
   {
      return lineObject is LineSegment;
   }
}

#endregion
#region EndlineLineSegmentLineObjectFilter
/// <summary>
/// Overrides the base test to accept only endline objects. GetPointsOfInterest uses it to find the
/// lines joined at a segment's ends.
/// </summary>
class EndlineLineSegmentLineObjectFilter : LineSegmentLineObjectFilter
{
   public override bool OnLineObject(LineObject lineObject)
   {
      return (lineObject is EndlineObject);
   }
}
#endregion
#region InlineGapLineSegmentLineObjectFilter
/// <summary>
/// Accepts only inline gaps. validateGapSymbolAsset uses it to find the gaps that may reference a
/// gap symbol.
/// </summary>
class InlineGapLineSegmentLineObjectFilter : LineObjectFilter
{
   public override bool OnLineObject(LineObject lineObject)
   {
      return (lineObject is InlineGap);
   }
}
#endregion

#endregion

#region Adapter Classes to Different Namespaces

/// <summary>
/// These global-namespace classes only forward their constructors to the validation error types of
/// the same name. The engine does not use them: inside its namespace those names are the error types.
/// </summary>
class DrawingErrorOrphanedAnnotation : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorOrphanedAnnotation
{
   public DrawingErrorOrphanedAnnotation(string drawingGuid) :
      base(drawingGuid)
   { }
}

class DrawingErrorAcadPrimitive : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorAcadPrimitive
{
   /// <summary>
   /// The name argument comes first and the drawing GUID second, matching the base constructor's
   /// parameter order.
   /// </summary>
   public DrawingErrorAcadPrimitive(string name, string guid) :
      base(name, guid)
   {}
}

class DrawingErrorLineNotTerminated : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorLineNotTerminated
{
   public DrawingErrorLineNotTerminated(string guid) :
      base(guid)
   { }
}

class DrawingErrorNonReducingReducer : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorNonReducingReducer
{
   public DrawingErrorNonReducingReducer(string guid) :
      base(guid)
   { }
}

class DrawingErrorFlippedReducer : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorFlippedReducer
{
   public DrawingErrorFlippedReducer(string guid) :
      base(guid)
   { }
}


class DrawingErrorSizeMismatchBasic : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorSizeMismatchBasic
{
   public DrawingErrorSizeMismatchBasic(string guid) :
      base(guid)
   { }
}

class DrawingErrorSizeMismatchReducer : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorSizeMismatchReducer
{
   public DrawingErrorSizeMismatchReducer(string guid) :
      base(guid)
   { }
}

class DrawingErrorSpecMismatchBasic : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorSpecMismatchBasic
{
   public DrawingErrorSpecMismatchBasic(string guid) :
      base(guid)
   { }
}
class DrawingErrorSpecMismatchBreak : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorSpecMismatchBreak
{
   public DrawingErrorSpecMismatchBreak(string guid) :
      base(guid)
   { }
}


class DrawingErrorUnresolvedOffPageConnector : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorUnresolvedOffPageConnector 
{
   public DrawingErrorUnresolvedOffPageConnector(string guid) :
      base(guid)
   { }
}
class DrawingErrorApparentConnection : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorApparentConnection
{
   public DrawingErrorApparentConnection(string guid) :
      base(guid)
   { }
}

class DrawingErrorFlowDirectionConflict : Autodesk.ProcessPower.PnIDDwgValidation.DrawingErrorFlowDirectionConflict
{
   public DrawingErrorFlowDirectionConflict(string guid) :
      base(guid)
   { }
}
#endregion
