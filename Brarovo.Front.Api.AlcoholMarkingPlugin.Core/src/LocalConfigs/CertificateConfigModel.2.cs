/*
 * Holds a certificate name and optional expiry date that are read from and written to JSON, and
 * compares instances by value on both fields.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    /// <summary>
    /// Opt-in mode serializes only members marked with JsonProperty.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CertificateConfigModel
    {
        [JsonProperty]
        public string Name { get; [UsedImplicitly] init; }

        [JsonProperty]
        public DateTime? ExpirationDate { get; [UsedImplicitly] init; }

        public override bool Equals(object obj) => Equals(obj as CertificateConfigModel);

        public bool Equals(CertificateConfigModel other)
        {
            // Two null dates compare equal, and names compare ordinally.
            return other != null && Name == other.Name && ExpirationDate == other.ExpirationDate;
        }

        public override int GetHashCode()
        {
            // Null fields hash as an empty name or DateTime.MinValue, so instances that are equal
            // always hash alike.
            return (Name ?? string.Empty).GetHashCode() * 397 ^ (ExpirationDate ?? DateTime.MinValue).GetHashCode();
        }
    }
}
