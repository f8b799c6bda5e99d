/*
 * Supplies an EntityModifiedException created without running any of its constructors, so all its
 * fields keep default values. Nothing is set afterwards; Create only returns a new wrapper.
 */
using System.Runtime.Serialization;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers {
    /// <inheritdoc />
    public sealed class EntityModifiedExceptionWrapper : IEntityModifiedExceptionWrapper
    {
        private readonly EntityModifiedException _instance;

        /// <inheritdoc />
        public EntityModifiedExceptionWrapper()
        {
            // Each wrapper allocates its own exception, so separate Create calls never share one.
            _instance = (EntityModifiedException) FormatterServices.GetUninitializedObject(typeof(EntityModifiedException));
        }

        /// <inheritdoc />
        public EntityModifiedException Original => _instance;

        /// <summary>
        /// Создает класс <see cref="EntityModifiedExceptionWrapper"/> с параметрами по умолчанию
        /// </summary>
        public static IEntityModifiedExceptionWrapper Create()
        {
            return new EntityModifiedExceptionWrapper();
        }
    }
}
