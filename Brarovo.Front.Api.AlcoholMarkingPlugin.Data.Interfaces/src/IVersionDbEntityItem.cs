/*
 * A stored version number with the date and time stored with it.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IVersionDbEntityItem : IDbEntity
    {
        int Number { get; set; }
        DateTime DateTime { get; set; }
    }
}
