/*
 * Reflection utilities that read a public static string property, read or toggle a public boolean
 * instance property by name, and find the method tagged with a given settings-or-operations value.
 * The property lookups throw NullReferenceException when the name matches no public property.
 */
using System;
using System.Reflection;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers
{
    public static class ReflectionHelper
    {
        public static string GetStaticStringProperty(this Type targetType, string propertyName)
        {
            PropertyInfo pi = targetType.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public);
            if (pi == null)
            {
                throw new NullReferenceException($"Property '{propertyName} not found!'");
            }

            // Returns null instead of throwing when the property exists but its value is not a
            // string.
            return pi.GetValue(null) as string;
        }

        public static bool GetBoolPropertyValue(this object obj, string propertyName)
        {
            PropertyInfo pi = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
            if (pi == null)
            {
                throw new NullReferenceException($"Property '{propertyName} not found!'");
            }

            // The unboxing cast throws if the value is not a boxed bool; InvertBoolProperty
            // behaves the same way.
            return (bool) pi.GetValue(obj);
        }

        public static void InvertBoolProperty(this object obj, string propertyName)
        {
            PropertyInfo pi = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
            if (pi == null)
            {
                throw new NullReferenceException($"Property '{propertyName} not found!'");
            }
            
            var value = (bool) pi.GetValue(obj);
            // A property without a set accessor makes SetValue throw ArgumentException.
            pi.SetValue(obj, !value);
        }

        /// <summary>
        /// Scans the types in array order, and each type's public and non-public instance methods,
        /// returning the first method whose SettingOrOperationAttribute matches, or null if none
        /// does. Static methods are never considered.
        /// </summary>
        public static MethodInfo GetMethodByAttribute(Type[] types, SettingsAndOperationsEnum settingOrOperation)
        {
            foreach (Type type in types)
            {
                foreach (MethodInfo methodInfo in type.GetMethods(BindingFlags.Instance |
                                                                  BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var attr = methodInfo.GetCustomAttribute<SettingOrOperationAttribute>();

                    if (attr != null && attr.Value == settingOrOperation)
                    {
                        return methodInfo;
                    }
                }
            }

            return null;
        }
    }
}
