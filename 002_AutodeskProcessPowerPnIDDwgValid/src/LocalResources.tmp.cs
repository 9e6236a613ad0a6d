// TEMPORARY stand-in for LocalResources until branch p002ui's version is merged.
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    internal static class LocalResources
    {
        internal static System.Drawing.Bitmap ErrorLogo { get { return new System.Drawing.Bitmap(16, 16); } }
        internal static System.Drawing.Bitmap ErrorType { get { return new System.Drawing.Bitmap(16, 16); } }
        internal static string IDS_ACTUALDISTANCE { get { return "IDS_ACTUALDISTANCE"; } }
        internal static string IDS_ACTUALDISTANCE_HELPER { get { return "IDS_ACTUALDISTANCE_HELPER"; } }
        internal static string IDS_ALERT_HASCHANGES { get { return "IDS_ALERT_HASCHANGES"; } }
        internal static string IDS_ALLOWEDDISTANCE { get { return "IDS_ALLOWEDDISTANCE"; } }
        internal static string IDS_ALLOWEDDISTANCE_HELPER { get { return "IDS_ALLOWEDDISTANCE_HELPER"; } }
        internal static string IDS_APPARENTCONNECTIONS_HELPER { get { return "IDS_APPARENTCONNECTIONS_HELPER"; } }
        internal static string IDS_AcadPrimitive_ACTION_HELPER { get { return "IDS_AcadPrimitive_ACTION_HELPER"; } }
        internal static string IDS_ApparentConnection_ACTION_HELPER { get { return "IDS_ApparentConnection_ACTION_HELPER"; } }
        internal static string IDS_BASEAUTOCAD_TYPE_HELPER { get { return "IDS_BASEAUTOCAD_TYPE_HELPER"; } }
        internal static string IDS_CHECKHIDDEN { get { return "IDS_CHECKHIDDEN"; } }
        internal static string IDS_CHILDREN_BASEAUTOCAD_ALL { get { return "IDS_CHILDREN_BASEAUTOCAD_ALL"; } }
        internal static string IDS_CHILDREN_BASEAUTOCAD_ANNOTATIONS { get { return "IDS_CHILDREN_BASEAUTOCAD_ANNOTATIONS"; } }
        internal static string IDS_CHILDREN_BASEAUTOCAD_BLOCKS { get { return "IDS_CHILDREN_BASEAUTOCAD_BLOCKS"; } }
        internal static string IDS_CHILDREN_BASEAUTOCAD_CIRCLES { get { return "IDS_CHILDREN_BASEAUTOCAD_CIRCLES"; } }
        internal static string IDS_CHILDREN_BASEAUTOCAD_LINES { get { return "IDS_CHILDREN_BASEAUTOCAD_LINES"; } }
        internal static string IDS_CHILDREN_BASEAUTOCAD_POLYLINES { get { return "IDS_CHILDREN_BASEAUTOCAD_POLYLINES"; } }
        internal static string IDS_CHILDREN_PID_APPARENTCONNECTIONS { get { return "IDS_CHILDREN_PID_APPARENTCONNECTIONS"; } }
        internal static string IDS_CHILDREN_PID_FLIPPEDREDUCER { get { return "IDS_CHILDREN_PID_FLIPPEDREDUCER"; } }
        internal static string IDS_CHILDREN_PID_FLOWDIRECTIONCONFLICTS { get { return "IDS_CHILDREN_PID_FLOWDIRECTIONCONFLICTS"; } }
        internal static string IDS_CHILDREN_PID_MISSINGCONNECTION { get { return "IDS_CHILDREN_PID_MISSINGCONNECTION"; } }
        internal static string IDS_CHILDREN_PID_NONREDUCINGREDUCER { get { return "IDS_CHILDREN_PID_NONREDUCINGREDUCER"; } }
        internal static string IDS_CHILDREN_PID_NONTERMINATINGLINES { get { return "IDS_CHILDREN_PID_NONTERMINATINGLINES"; } }
        internal static string IDS_CHILDREN_PID_ORPHANEDANNOTATIONS { get { return "IDS_CHILDREN_PID_ORPHANEDANNOTATIONS"; } }
        internal static string IDS_CHILDREN_PID_SIZEMISMATCHES { get { return "IDS_CHILDREN_PID_SIZEMISMATCHES"; } }
        internal static string IDS_CHILDREN_PID_SPECMISMATCHES { get { return "IDS_CHILDREN_PID_SPECMISMATCHES"; } }
        internal static string IDS_CHILDREN_PID_UnresolvedOffPageConnectors { get { return "IDS_CHILDREN_PID_UnresolvedOffPageConnectors"; } }
        internal static string IDS_COLLAPSIBLE_BUTTON_TEXT { get { return "IDS_COLLAPSIBLE_BUTTON_TEXT"; } }
        internal static string IDS_COMPONENT_MATERIAL_SPEC_HELPER { get { return "IDS_COMPONENT_MATERIAL_SPEC_HELPER"; } }
        internal static string IDS_COMPONENT_SIZE { get { return "IDS_COMPONENT_SIZE"; } }
        internal static string IDS_COMPONENT_SIZE_HELPER { get { return "IDS_COMPONENT_SIZE_HELPER"; } }
        internal static string IDS_COMPONENT_SPEC { get { return "IDS_COMPONENT_SPEC"; } }
        internal static string IDS_CONFLICTS_FLOW_DIRECTION_HELPER { get { return "IDS_CONFLICTS_FLOW_DIRECTION_HELPER"; } }
        internal static string IDS_Classify_ACTION_DISPLAYNAME { get { return "IDS_Classify_ACTION_DISPLAYNAME"; } }
        internal static string IDS_CreateConnection_ACTION_DISPLAYNAME { get { return "IDS_CreateConnection_ACTION_DISPLAYNAME"; } }
        internal static string IDS_DESCRIPTION_BASEAUTOCAD { get { return "IDS_DESCRIPTION_BASEAUTOCAD"; } }
        internal static string IDS_DESCRIPTION_BASEAUTOCAD_ALL { get { return "IDS_DESCRIPTION_BASEAUTOCAD_ALL"; } }
        internal static string IDS_DESCRIPTION_BASEAUTOCAD_ANNOTATIONS { get { return "IDS_DESCRIPTION_BASEAUTOCAD_ANNOTATIONS"; } }
        internal static string IDS_DESCRIPTION_BASEAUTOCAD_BLOCKS { get { return "IDS_DESCRIPTION_BASEAUTOCAD_BLOCKS"; } }
        internal static string IDS_DESCRIPTION_BASEAUTOCAD_CIRCLES { get { return "IDS_DESCRIPTION_BASEAUTOCAD_CIRCLES"; } }
        internal static string IDS_DESCRIPTION_BASEAUTOCAD_LINES { get { return "IDS_DESCRIPTION_BASEAUTOCAD_LINES"; } }
        internal static string IDS_DESCRIPTION_BASEAUTOCAD_POLYLINES { get { return "IDS_DESCRIPTION_BASEAUTOCAD_POLYLINES"; } }
        internal static string IDS_DESCRIPTION_PID { get { return "IDS_DESCRIPTION_PID"; } }
        internal static string IDS_DESCRIPTION_PID_APPARENTCONNECTIONS { get { return "IDS_DESCRIPTION_PID_APPARENTCONNECTIONS"; } }
        internal static string IDS_DESCRIPTION_PID_FLIPPEDREDUCER { get { return "IDS_DESCRIPTION_PID_FLIPPEDREDUCER"; } }
        internal static string IDS_DESCRIPTION_PID_FLOWDIRECTIONCONFLICTS { get { return "IDS_DESCRIPTION_PID_FLOWDIRECTIONCONFLICTS"; } }
        internal static string IDS_DESCRIPTION_PID_NONREDUCINGREDUCER { get { return "IDS_DESCRIPTION_PID_NONREDUCINGREDUCER"; } }
        internal static string IDS_DESCRIPTION_PID_NONTERMINATINGLINES { get { return "IDS_DESCRIPTION_PID_NONTERMINATINGLINES"; } }
        internal static string IDS_DESCRIPTION_PID_ORPHANEDANNOTATIONS { get { return "IDS_DESCRIPTION_PID_ORPHANEDANNOTATIONS"; } }
        internal static string IDS_DESCRIPTION_PID_SIZEMISMATCHES { get { return "IDS_DESCRIPTION_PID_SIZEMISMATCHES"; } }
        internal static string IDS_DESCRIPTION_PID_SPECMISMATCHES { get { return "IDS_DESCRIPTION_PID_SPECMISMATCHES"; } }
        internal static string IDS_DESCRIPTION_PID_UnresolvedOffPageConnectors { get { return "IDS_DESCRIPTION_PID_UnresolvedOffPageConnectors"; } }
        internal static string IDS_ENTITY_ERASED_PROMPT { get { return "IDS_ENTITY_ERASED_PROMPT {0}"; } }
        internal static string IDS_ERROR_ACTION { get { return "IDS_ERROR_ACTION"; } }
        internal static string IDS_ERROR_MARKED_AS_IGNORED { get { return "IDS_ERROR_MARKED_AS_IGNORED"; } }
        internal static string IDS_ERROR_PROMPT_TITLE { get { return "IDS_ERROR_PROMPT_TITLE {0}"; } }
        internal static string IDS_ERROR_TYPE { get { return "IDS_ERROR_TYPE"; } }
        internal static string IDS_Erase_ACTION_DISPLAYNAME { get { return "IDS_Erase_ACTION_DISPLAYNAME"; } }
        internal static string IDS_FAILED_LOAD_PROJECT_PROMPT { get { return "IDS_FAILED_LOAD_PROJECT_PROMPT {0}"; } }
        internal static string IDS_FLIPPED_REDUCER_HELPER { get { return "IDS_FLIPPED_REDUCER_HELPER"; } }
        internal static string IDS_Fix_ACTION_DISPLAYNAME { get { return "IDS_Fix_ACTION_DISPLAYNAME"; } }
        internal static string IDS_Flip_ACTION_DISPLAYNAME { get { return "IDS_Flip_ACTION_DISPLAYNAME"; } }
        internal static string IDS_FlippedReducer_ACTION_HELPER { get { return "IDS_FlippedReducer_ACTION_HELPER"; } }
        internal static string IDS_FlowDirectionConflict_ACTION_HELPER { get { return "IDS_FlowDirectionConflict_ACTION_HELPER"; } }
        internal static string IDS_Ignore_ACTION_DISPLAYNAME { get { return "IDS_Ignore_ACTION_DISPLAYNAME"; } }
        internal static string IDS_Inherit_line_size_ACTION_DISPLAYNAME { get { return "IDS_Inherit_line_size_ACTION_DISPLAYNAME"; } }
        internal static string IDS_Inherit_line_spec_ACTION_DISPLAYNAME { get { return "IDS_Inherit_line_spec_ACTION_DISPLAYNAME"; } }
        internal static string IDS_LABLE_ERRORVALIDATION_ESW { get { return "IDS_LABLE_ERRORVALIDATION_ESW"; } }
        internal static string IDS_LINE_MATERIAL_SPEC_HELPER { get { return "IDS_LINE_MATERIAL_SPEC_HELPER"; } }
        internal static string IDS_LINE_SIZE { get { return "IDS_LINE_SIZE"; } }
        internal static string IDS_LINE_SIZE_HELPER { get { return "IDS_LINE_SIZE_HELPER"; } }
        internal static string IDS_LINE_SPEC { get { return "IDS_LINE_SPEC"; } }
        internal static string IDS_LineNotTerminated_ACTION_HELPER { get { return "IDS_LineNotTerminated_ACTION_HELPER"; } }
        internal static string IDS_MNU_CHECKALL { get { return "IDS_MNU_CHECKALL"; } }
        internal static string IDS_MNU_CLEARALL { get { return "IDS_MNU_CLEARALL"; } }
        internal static string IDS_MULTIPLE_ACTIONS { get { return "IDS_MULTIPLE_ACTIONS"; } }
        internal static string IDS_MULTIPLE_VALUES { get { return "IDS_MULTIPLE_VALUES"; } }
        internal static string IDS_NONREDUCING_REDUCER_HELPER { get { return "IDS_NONREDUCING_REDUCER_HELPER"; } }
        internal static string IDS_NONTERMINATINGLINES_HELPER { get { return "IDS_NONTERMINATINGLINES_HELPER"; } }
        internal static string IDS_NUMBER_ERASED { get { return "IDS_NUMBER_ERASED {0}"; } }
        internal static string IDS_NUMBER_ERASED_HELPER { get { return "IDS_NUMBER_ERASED_HELPER {0}"; } }
        internal static string IDS_NUMBER_IGNORED { get { return "IDS_NUMBER_IGNORED {0}"; } }
        internal static string IDS_NUMBER_IGNORED_HELPER { get { return "IDS_NUMBER_IGNORED_HELPER {0}"; } }
        internal static string IDS_NUMBER_OF_ERRORS { get { return "IDS_NUMBER_OF_ERRORS {0}"; } }
        internal static string IDS_NUMBER_OF_ERRORS_HELPER { get { return "IDS_NUMBER_OF_ERRORS_HELPER {0}"; } }
        internal static string IDS_NonReducingReducer_ACTION_HELPER { get { return "IDS_NonReducingReducer_ACTION_HELPER"; } }
        internal static string IDS_OBJECT_TYPE { get { return "IDS_OBJECT_TYPE"; } }
        internal static string IDS_ORPHANEDANNOTATIONS_HELPER { get { return "IDS_ORPHANEDANNOTATIONS_HELPER"; } }
        internal static string IDS_OVERALL_PROGRESS_PROMPT { get { return "{0} of {1}"; } }
        internal static string IDS_OrphanedAnnotation_ACTION_HELPER { get { return "IDS_OrphanedAnnotation_ACTION_HELPER"; } }
        internal static string IDS_PROCESS_DLG_CURRENT_ERROR_NUMBER { get { return "IDS_PROCESS_DLG_CURRENT_ERROR_NUMBER {0}"; } }
        internal static string IDS_PROCESS_DLG_CURRENT_STATUS_PROMPT_FOR_NON_PNID { get { return "Checking entity {0}"; } }
        internal static string IDS_PROCESS_DLG_CURRENT_STATUS_PROMPT_FOR_PNID { get { return "Checking {0} {1}"; } }
        internal static string IDS_PROCESS_FILENAME_PROMPT { get { return "IDS_PROCESS_FILENAME_PROMPT {0}"; } }
        internal static string IDS_READONLY { get { return "IDS_READONLY"; } }
        internal static string IDS_Resolve_ACTION_DISPLAYNAME { get { return "IDS_Resolve_ACTION_DISPLAYNAME"; } }
        internal static string IDS_SELECTED_DOCUMENT_UNAVAILABLE_PROMPT { get { return "IDS_SELECTED_DOCUMENT_UNAVAILABLE_PROMPT {0}"; } }
        internal static string IDS_SIZE_MISMATCH_HELPER { get { return "IDS_SIZE_MISMATCH_HELPER"; } }
        internal static string IDS_SPEC_MISMATCH_HELPER { get { return "IDS_SPEC_MISMATCH_HELPER"; } }
        internal static string IDS_SizeMismatchBasic_ACTION_HELPER { get { return "IDS_SizeMismatchBasic_ACTION_HELPER"; } }
        internal static string IDS_SizeMismatchReducer_ACTION_HELPER { get { return "IDS_SizeMismatchReducer_ACTION_HELPER"; } }
        internal static string IDS_SpecMismatchBasic_ACTION_HELPER { get { return "IDS_SpecMismatchBasic_ACTION_HELPER"; } }
        internal static string IDS_SpecMismatchBreak_ACTION_HELPER { get { return "IDS_SpecMismatchBreak_ACTION_HELPER"; } }
        internal static string IDS_TOOLTIP_REFRESH { get { return "IDS_TOOLTIP_REFRESH"; } }
        internal static string IDS_TOOLTIP_VALSETTINGS { get { return "IDS_TOOLTIP_VALSETTINGS"; } }
        internal static string IDS_TOP_BASEAUTOCAD { get { return "IDS_TOP_BASEAUTOCAD"; } }
        internal static string IDS_TOP_BASEAUTOCAD_HELPER { get { return "IDS_TOP_BASEAUTOCAD_HELPER"; } }
        internal static string IDS_TOP_PID { get { return "IDS_TOP_PID"; } }
        internal static string IDS_UNLABELED_CLASS { get { return "Unlabeled {0}"; } }
        internal static string IDS_Unassigned_ACTION_DISPLAYNAME { get { return "IDS_Unassigned_ACTION_DISPLAYNAME"; } }
        internal static string IDS_UnresolvedOffPageConnector_ACTION_HELPER { get { return "IDS_UnresolvedOffPageConnector_ACTION_HELPER"; } }
        internal static string IDS_UnresolvedOffPageConnectors_HELPER { get { return "IDS_UnresolvedOffPageConnectors_HELPER"; } }
        internal static string IDS_UpdateFlowDirection_ACTION_DISPLAYNAME { get { return "IDS_UpdateFlowDirection_ACTION_DISPLAYNAME"; } }
        internal static string IDS_VALCONFIG_ERROR_INFORMATION { get { return "IDS_VALCONFIG_ERROR_INFORMATION"; } }
        internal static string IDS_VALIDATION_ESW_TITLE { get { return "IDS_VALIDATION_ESW_TITLE"; } }
        internal static string IDS_VALIDATION_NOPROJECTLOADED { get { return "IDS_VALIDATION_NOPROJECTLOADED"; } }
        internal static string IDS_VALIDATION_TREE_ROOT { get { return "IDS_VALIDATION_TREE_ROOT"; } }
        internal static string IDS_VALSUMMARY_ERRORPROMPT { get { return "IDS_VALSUMMARY_ERRORPROMPT {0}"; } }
        internal static string IDS_WARNING_ACAD_BUSY { get { return "IDS_WARNING_ACAD_BUSY"; } }
        internal static string IDS_WARNING_DISTANCE_CANT_NEGATIVE { get { return "IDS_WARNING_DISTANCE_CANT_NEGATIVE"; } }
        internal static string IDS_WARNING_INPUT_NUMERIC_VALUE { get { return "IDS_WARNING_INPUT_NUMERIC_VALUE"; } }
        internal static string IDS_WARNING_LOCKEDLAYER { get { return "IDS_WARNING_LOCKEDLAYER"; } }
        internal static string IDS_WARNING_PROMPT_TITLE { get { return "IDS_WARNING_PROMPT_TITLE {0}"; } }
        internal static System.Drawing.Bitmap IgnoredError { get { return new System.Drawing.Bitmap(16, 16); } }
        internal static System.Drawing.Bitmap acaddwg { get { return new System.Drawing.Bitmap(16, 16); } }
        internal static System.Drawing.Bitmap acaddwgReadonly { get { return new System.Drawing.Bitmap(16, 16); } }
        internal static System.Drawing.Bitmap opm_acpi_dblChevDn { get { return new System.Drawing.Bitmap(16, 16); } }
        internal static System.Drawing.Bitmap opm_acpi_dblChevUp { get { return new System.Drawing.Bitmap(16, 16); } }
        internal static System.Drawing.Bitmap refreshBtn { get { return new System.Drawing.Bitmap(16, 16); } }
        internal static System.Drawing.Bitmap valSettingBtn { get { return new System.Drawing.Bitmap(16, 16); } }
    }
}
