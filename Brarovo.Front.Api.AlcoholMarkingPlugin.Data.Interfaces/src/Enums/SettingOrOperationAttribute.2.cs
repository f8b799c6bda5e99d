/*
 * Tags a method with one SettingsAndOperationsEnum value, read back through Value; it applies to
 * methods only and is not inherited by overrides.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public class SettingOrOperationAttribute : Attribute
    {
        public SettingsAndOperationsEnum Value { get; }

        public SettingOrOperationAttribute(SettingsAndOperationsEnum value)
        {
            Value = value;
        }
    }
}
