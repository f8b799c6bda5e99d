/*
 * Describes a certificate by name and optional expiration date, with value equality so instances
 * with equal fields compare and hash alike.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    public class CertificateConfigModel
    {
        public string Name { get; init; }
        public DateTime? ExpirationDate { get; init; }

        public override bool Equals(object obj)
        {
            return Equals(obj as CertificateConfigModel);
        }

        public bool Equals(CertificateConfigModel other)
        {
            return other != null
                   && Name == other.Name
                   && ExpirationDate == other.ExpirationDate;
        }

        public override int GetHashCode()
        {
            // A null name hashes as an empty string and a null date as DateTime.MinValue, keeping
            // the hash consistent with Equals.
            return (Name ?? string.Empty).GetHashCode() * 397 ^ (ExpirationDate ?? DateTime.MinValue).GetHashCode();
        }
    }
}
