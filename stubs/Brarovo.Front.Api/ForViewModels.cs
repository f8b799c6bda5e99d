// Stand-in for the host SDK (Brarovo.Front.Api): the members the view models (008) call that the
// other stand-in files lack.
using System;

namespace Brarovo.Front.Api.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute
    {
    }
}
