// Stand-in for the host SDK (Brarovo.Front.Api): code annotations the SDK carries.
using System;

namespace Brarovo.Front.Api.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
