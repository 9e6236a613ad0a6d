/*
 * Limits which types a BinaryFormatter may create when an errors file is read. BindToType resolves
 * the named type and throws SerializationException for anything it cannot resolve or does not
 * allow. ValidationErrorManager.Load turns that exception into a null result.
 */
using System;
using System.Runtime.Serialization;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Validation;
using Autodesk.ProcessPower.ReferenceUtilities;
using Autodesk.ProcessPower.PnIDProject;
using Autodesk.AutoCAD.DatabaseServices;
using Type = System.Type;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    ///     Resolves serialized types from their type and assembly names,
    ///     limited to the types an errors file holds.
    /// </summary>
    internal sealed class WeakBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Type.GetType returns null rather than throwing when the name cannot be resolved, so
            // such a type takes the same path as a disallowed one.
            Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            if (type == null || !IsKnownType(type))
            {
                throw new SerializationException(string.Format("Unexpected type in errors file: {0}", typeName));
            }
            return type;
        }

        private static bool IsKnownType(Type type)
        {
            if (type.IsArray)
                return IsKnownType(type.GetElementType());
            // A generic type passes only if every argument and its definition pass, so
            // LinkedList<PpObjectId> fails because the LinkedList definition lies outside both
            // allowed assemblies.
            if (type.IsGenericType)
            {
                foreach (Type arg in type.GetGenericArguments())
                {
                    if (!IsKnownType(arg))
                        return false;
                }
                type = type.GetGenericTypeDefinition();
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(Guid) || type == typeof(DateTime))
                return true;
            // Any other type must come from this validation assembly or from the assembly defining
            // PpObjectId.
            return type.Assembly == typeof(ValidationError).Assembly
                || type.Assembly == typeof(PpObjectId).Assembly;
        }
    }
}
