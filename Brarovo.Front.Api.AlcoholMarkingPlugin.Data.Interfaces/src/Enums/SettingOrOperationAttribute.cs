/*
 * Attribute that tags a method with a single SettingsAndOperationsEnum value, set once through the
 * constructor and read back through Value.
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
