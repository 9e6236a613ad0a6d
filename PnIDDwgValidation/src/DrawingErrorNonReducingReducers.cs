using System.Resources;
using Autodesk.ProcessPower.Validation;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PnIDProject;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
}
