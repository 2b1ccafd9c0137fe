/*
 * Extension helpers that call methods and read private fields by name through reflection, throwing
 * InvalidOperationException when the name isn't found.
 */
using System;
using System.Reflection;

namespace NickBetterTrainingMode.Utils
{
    public static class ReflectionUtil
    {
        public static object InvokeMethod(this object obj, string methodName, params object[] methodParams)
        {
            // The lookup is by name on the runtime type, so an overloaded name makes GetMethod
            // throw rather than pick one.
            var method = obj.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            if (method == null)
            {
                throw new InvalidOperationException($"{methodName} is not a member of {obj.GetType().Name}");
            }
            else
            {
                return method.Invoke(obj, methodParams);
            }
        }
        public static T GetPrivateField<T>(this object obj, string fieldName, Type targetType)
        {
            // Only instance fields declared on targetType are found; private fields of a base type
            // are not.
            var field = targetType.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (field == null)
            {
                throw new InvalidOperationException($"{fieldName} is not a member of {targetType.Name}");
            }
            else
            {
                return (T)field.GetValue(obj);
            }
        }
        public static T GetPrivateField<T>(this object obj, string fieldName)
        {
            return GetPrivateField<T>(obj, fieldName, obj.GetType());
        }
    }
}
