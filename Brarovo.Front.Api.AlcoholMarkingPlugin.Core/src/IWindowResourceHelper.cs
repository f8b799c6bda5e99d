/*
 * Looks up a resource by key and returns it as an untyped object.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public interface IWindowResourceHelper
    {
        object FindResource(object key);
    }
}
