/*
 * Generic wrapper over EntityChangedEventArgs, limited to class entities implementing IEntity,
 * with SetEntity assigning the entity.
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
