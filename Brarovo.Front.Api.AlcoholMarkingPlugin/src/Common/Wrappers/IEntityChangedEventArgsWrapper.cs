/*
 * Generic wrapper over EntityChangedEventArgs; T must be a reference type implementing IEntity,
 * and SetEntity sets the carried entity.
 */
using Brarovo.Front.Api.Data.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    public interface IEntityChangedEventArgsWrapper<T> where T : class, IEntity
    {
        EntityChangedEventArgs<T> Original { get; }

        void SetEntity(T entity);
    }
}
