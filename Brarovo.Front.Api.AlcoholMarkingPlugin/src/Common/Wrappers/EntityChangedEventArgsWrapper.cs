/*
 * Produces EntityChangedEventArgs<T> objects that carry a chosen entity, without calling their
 * constructors. The wrapper allocates an uninitialized instance, and SetEntity writes the entity
 * by reflection into the private field behind Entity. Create runs both steps and returns Original.
 */
using System.Reflection;
using System.Runtime.Serialization;
using Brarovo.Front.Api.Data.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers {
    /// <inheritdoc cref="IEntityChangedEventArgsWrapper{T}" />
    public sealed class EntityChangedEventArgsWrapper<T> : IEntityChangedEventArgsWrapper<T> where T : class, IEntity {
        /// <summary>
        /// This is resolved once for each closed type T. If the field name does not match, it is
        /// null and SetEntity throws.
        /// </summary>
        private static readonly FieldInfo s_entityField =
            typeof(EntityChangedEventArgs<T>).GetField("<Entity>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly EntityChangedEventArgs<T> _instance;

        /// <inheritdoc />
        public EntityChangedEventArgsWrapper()
        {
            _instance = (EntityChangedEventArgs<T>) FormatterServices.GetUninitializedObject(typeof(EntityChangedEventArgs<T>));
        }

        /// <inheritdoc />
        public EntityChangedEventArgs<T> Original => _instance;

        /// <inheritdoc />
        public void SetEntity(T entity)
        {
            s_entityField.SetValue(_instance, entity);
        }

        /// <summary>
        /// Создать класс <see cref="EntityChangedEventArgs{T}" /> с параметрами по умолчанию
        /// </summary>
        public static EntityChangedEventArgs<T> Create(T entity)
        {
            var result = new EntityChangedEventArgsWrapper<T>();
            // There is no null check: a null entity is written as null, the value the
            // uninitialized field already held.
            result.SetEntity(entity);
            return result.Original;
        }
    }
}
