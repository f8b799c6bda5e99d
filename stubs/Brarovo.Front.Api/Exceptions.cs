// Stand-in for the host SDK (Brarovo.Front.Api): exceptions the host throws to the plug-in.
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.Exceptions
{
    /// <summary>
    /// The EGAIS registry refused excise stamps: unknown ones, ones without volume left, ones of
    /// another alcohol code and ones registered to another FSRAR id.
    /// </summary>
    public class EgaisDataException : Exception
    {
        public EgaisDataException(string message, IReadOnlyList<string> exciseStamps, IReadOnlyList<string> exciseStampsAlcCodes = null,
            IReadOnlyList<string> exciseStampsEmptyVolumes = null, IReadOnlyList<(string exciseStamp, string fsrarId)> exciseStampsUnequalFsrarIds = null)
            : base(message)
        {
            ExciseStamps = exciseStamps;
            ExciseStampsAlcCodes = exciseStampsAlcCodes;
            ExciseStampsEmptyVolumes = exciseStampsEmptyVolumes;
            ExciseStampsUnequalFsrarIds = exciseStampsUnequalFsrarIds;
        }

        public IReadOnlyList<string> ExciseStamps { get; }
        public IReadOnlyList<string> ExciseStampsAlcCodes { get; }
        public IReadOnlyList<string> ExciseStampsEmptyVolumes { get; }
        public IReadOnlyList<(string exciseStamp, string fsrarId)> ExciseStampsUnequalFsrarIds { get; }
    }

    /// <summary>
    /// The EGAIS registry refused a beer write-off: the products (and volumes) it refused.
    /// </summary>
    public class EgaisDataBeerException : Exception
    {
        public EgaisDataBeerException(string message, IReadOnlyList<(Guid productId, decimal? amount)> productsData = null) : base(message)
        {
            ProductsData = productsData;
        }

        public IReadOnlyList<(Guid productId, decimal? amount)> ProductsData { get; }
    }

    /// <summary>
    /// An entity was changed by someone else while it was being edited.
    /// </summary>
    public class EntityModifiedException : Exception
    {
        public EntityModifiedException(string message) : base(message)
        {
        }
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A call of another terminal's external operation failed.
    /// </summary>
    public class ExternalOperationCallingException : Exception
    {
        public ExternalOperationCallingException(string message, ExternalOperationCallingExceptionReason reason, Exception innerException = null)
            : base(message, innerException)
        {
            Reason = reason;
        }

        public ExternalOperationCallingExceptionReason Reason { get; }
    }

    public enum ExternalOperationCallingExceptionReason
    {
        OperationFailed,
        ExecutorNotPresent,
        OperationNotRegistered,
        VersionConsistencyError
    }

    public class AgentOperationFailedException : Exception
    {
        public AgentOperationFailedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A user could not be authenticated (e.g. by an unknown pin).
    /// </summary>
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }
}
