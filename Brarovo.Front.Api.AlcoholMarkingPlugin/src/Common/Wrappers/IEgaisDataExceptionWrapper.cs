/*
 * Wraps an EgaisDataException and fills it through two setters: one takes excise stamps, the other
 * takes stamps with empty volumes.
 */
using Brarovo.Front.Api.Exceptions;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    public interface IEgaisDataExceptionWrapper
    {
        EgaisDataException Original { get; }

        void SetExciseStamps(List<string> stamps);
        void SetExciseStampsEmptyVolumes(List<string> stamps);
    }
}
