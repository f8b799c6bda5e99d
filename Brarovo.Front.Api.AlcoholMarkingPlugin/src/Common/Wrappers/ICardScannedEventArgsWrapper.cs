/*
 * Wraps CardScannedEventArgs; data is written through SetData rather than through a property
 * setter.
 */
using Brarovo.Front.Api.Data.Device;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    public interface ICardScannedEventArgsWrapper
    {
        CardScannedEventArgs Original { get; }

        void SetData(string data);
    }
}
