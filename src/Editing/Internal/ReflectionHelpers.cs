/*
 * Sets a non-public instance field by name, throwing ArgumentException if no such field is found.
 * One overload searches the object's runtime type; the generic one searches the given type
 * argument, which reaches private fields declared on a base type that GetField with these flags
 * does not return from a derived type.
 */
using System;
using System.Reflection;


namespace SelleVan.Editing.Internal
{
    internal static class ReflectionHelpers
    {
        internal static void SetPrivateInstanceFieldValue(object instanceObj, string memberName, object value)
        {
            FieldInfo field = instanceObj.GetType().GetField(memberName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);

            if (field == null)
                throw new ArgumentException(string.Format("Could not find the private instance field '{0}'", memberName));
            
            field.SetValue(instanceObj, value);
        }

        internal static void SetPrivateInstanceFieldValue<InstanceType>(this object instanceObj, string memberName, object value)
        {
            FieldInfo field = typeof(InstanceType).GetField(memberName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);

            if (field == null)
                throw new ArgumentException(string.Format("Could not find the private instance field '{0}'", memberName));

            field.SetValue(instanceObj, value);
        }
    }
}
