/*
 * Carries out the action a user picked for one validation error. Execute maps the action code to a
 * handler, and each handler reports success as a bool. The erase handler first drops the entity
 * from the editor's implied selection, then erases it inside a transaction on the entity's own
 * drawing database and redraws the screen. The fix handler reads one named property from the
 * object that raised the error and writes that value onto each object listed in the error's issue
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    /// This class implements the validation actions.
    /// </summary>
    class Actions
    {
        /// <summary>
        /// kIgnore and kUnassigned count as done without touching the drawing. Any code the switch
        /// does not list leaves bRet false, so the caller sees a failure.
        /// </summary>
        public static bool Execute (DataLinksManager dlm, ValidationAction.ActionCode nActionCode, ValidationError oError)
        {
            bool bRet = false;
        
            switch (nActionCode)
            {
                case ValidationAction.ActionCode.kClassify:
                    bRet = ClassifyEntity(oError.ObjectId);
                    break;
                case ValidationAction.ActionCode.kErase:
                    bRet = EraseEntity(dlm, oError.ObjectId);
                    break;
                case ValidationAction.ActionCode.kFix:
                    bRet = FixError(dlm, oError);
                    break;
                case ValidationAction.ActionCode.kIgnore:
                case ValidationAction.ActionCode.kUnassigned:
                    bRet = true;
                    break;
            }
                
            return bRet;
        }

        private static bool ClassifyEntity(PpObjectId PpObjectId)
        {
            return false;
        }
        
        
        private static bool EraseEntity(DataLinksManager oDataLinksManager, PpObjectId PpObjId)
        {
            // With a null manager nothing is erased, but the method still reaches the final return
            // of true.
            if (oDataLinksManager != null)
            {
                try
                {
                    // Both lookups sit inside the try, so a DataLinks failure to resolve the id
                    // ends in the DLException handler and returns false.
                    Database oDrawing = oDataLinksManager.GetDrawing(PpObjId);
                    Autodesk.AutoCAD.DatabaseServices.ObjectId oAcObjId = oDataLinksManager.MakeAcDbObjectId(PpObjId);
        
                    TransactionManager oTM =  oDrawing.TransactionManager;
                    using (Transaction oTran = oTM.StartTransaction())
                    {

                        //unselect this Entity
                        Autodesk.AutoCAD.EditorInput.Editor oCurrEditor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                        Autodesk.AutoCAD.EditorInput.PromptSelectionResult oPromptSelRet;
                        // SelectImplied returns the current pickfirst selection. It is rebuilt
                        // without the target entity, so the selection no longer holds an id that
                        // is about to be erased.
                        oPromptSelRet = oCurrEditor.SelectImplied();
                        if (oPromptSelRet.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK && oPromptSelRet.Value != null)
                        {
                            Autodesk.AutoCAD.EditorInput.SelectionSet oSelSet = oPromptSelRet.Value;
                            List<Autodesk.AutoCAD.DatabaseServices.ObjectId> oIdList = new List<Autodesk.AutoCAD.DatabaseServices.ObjectId>();
                            foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId objId in oSelSet.GetObjectIds())
                            {
                                if (objId.Equals(oAcObjId))
                                {
                                    continue;
                                }
                                else
                                {
                                    oIdList.Add(objId);
                                }
                            }
                            Autodesk.AutoCAD.DatabaseServices.ObjectId[] oArrObjIds = oIdList.ToArray();
                            // If the target was the only selected object, the array is empty and
                            // the implied selection is cleared.
                            oCurrEditor.SetImpliedSelection(oArrObjIds);
                            oIdList = null;
                            oArrObjIds = null;
                        }

                        // If opening or erasing throws, Commit is never reached and disposing the
                        // transaction rolls the change back. An ObjectIsLocked failure lands in
                        // the AutoCAD exception handler below.
                        Autodesk.AutoCAD.DatabaseServices.Entity oEntity = (Autodesk.AutoCAD.DatabaseServices.Entity)oTran.GetObject(oAcObjId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                        oEntity.Erase();
                        oTran.Commit();
                    }
                    // This runs after the transaction has committed, so the erased entity is
                    // already gone when the screen is refreshed.
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
                }
                catch (Autodesk.AutoCAD.Runtime.Exception axe)
                {
                    // Only ObjectIsLocked gets the locked-layer warning on the command line. Every
                    // other AutoCAD error returns false silently.
                    if (axe.ErrorStatus == Autodesk.AutoCAD.Runtime.ErrorStatus.ObjectIsLocked)
                    {
	                     Autodesk.AutoCAD.ApplicationServices.Document oCurDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
	                     Autodesk.AutoCAD.EditorInput.Editor oEditor = oCurDocument.Editor ;              
		                 oEditor.WriteMessage("\n");
	                     oEditor.WriteMessage(LocalResources.IDS_WARNING_LOCKEDLAYER);
		                 oEditor.WriteMessage("\n");
                    }
                    return false;
                }
                catch (Autodesk.ProcessPower.DataLinks.DLException)
                {
                    return (false);
                }

                catch (System.Exception)
                {
                    return (false);
                }
            }
	    return (true);
        }

        private static bool FixError(DataLinksManager dlm, ValidationError oError)
        {
            bool bRet = false;

            string strInheritProperty = oError.FixErrorInheritProperty;
            // An empty property name means the error has no inherit fix, so FixError returns
            // false.
            if (strInheritProperty.Length > 0)
            {
                bRet = InheritLineProperty (dlm, oError, strInheritProperty);
            }

            return bRet;
        }

        private static bool InheritLineProperty(DataLinksManager oDataLinksManager, ValidationError oError, string strProperty)
        {
            StringCollection strCollPropertyName = new StringCollection();

            strCollPropertyName.Add(strProperty);
            // The same name collection is used for the read and for every write, so each issue
            // object gets exactly the values read from oError.ObjectId. An empty IssueObjectIds
            // writes nothing and still returns true. Exceptions from these calls are not caught
            // here and pass up through Execute.
            StringCollection strCollPropertyValues = oDataLinksManager.GetProperties(oError.ObjectId, strCollPropertyName,true);
            foreach (PpObjectId PpId in oError.IssueObjectIds)
            {
                oDataLinksManager.SetProperties (PpId, strCollPropertyName, strCollPropertyValues);
            }

            return true;
        }
    }
}
