/*
 * Builds EgaisDataException objects without calling any of their constructors. The wrapper
 * allocates an empty instance. Its two setters then write stamp lists by reflection into the
 * private fields behind the ExciseStamps and ExciseStampsEmptyVolumes properties. Create chains
 * these steps and returns Original, the same object the setters changed.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers {
    /// <inheritdoc />
    public sealed class EgaisDataExceptionWrapper : IEgaisDataExceptionWrapper
    {
        /// <summary>
        /// Each FieldInfo is looked up once, by the exact name of the property's backing field. If
        /// no field has that name, GetField yields null and the matching setter throws.
        /// </summary>
        private static readonly FieldInfo s_exciseStampsField =
            typeof(EgaisDataException).GetField("<ExciseStamps>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly FieldInfo s_emptyVolumesField =
            typeof(EgaisDataException).GetField("<ExciseStampsEmptyVolumes>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly EgaisDataException _instance;

        /// <inheritdoc />
        public EgaisDataExceptionWrapper()
        {
            // No constructor runs here, so both stamp lists start as null until a setter fills
            // them.
            _instance = (EgaisDataException) FormatterServices.GetUninitializedObject(typeof(EgaisDataException));
        }

        /// <inheritdoc />
        public EgaisDataException Original => _instance;

        /// <inheritdoc />
        public void SetExciseStamps(List<string> stamps)
        {
            s_exciseStampsField.SetValue(_instance, stamps);
        }

        /// <inheritdoc />
        public void SetExciseStampsEmptyVolumes(List<string> stamps)
        {
            s_emptyVolumesField.SetValue(_instance, stamps);
        }

        /// <summary>
        /// Создать класс <see cref="EgaisDataException"/>
        /// </summary>
        public static EgaisDataException Create(
            List<string> exciseStamps = null,
            List<string> emptyVolumes = null)
        {
            var result = new EgaisDataExceptionWrapper();

            // A null argument skips its setter, so that property stays null rather than an empty
            // list. For example, Create(null, volumes) fills only the empty-volume stamps.
            if (exciseStamps != null)
            {
                result.SetExciseStamps(exciseStamps);
            }

            if (emptyVolumes != null)
            {
                result.SetExciseStampsEmptyVolumes(emptyVolumes);
            }

            return result.Original;
        }
    }
}
