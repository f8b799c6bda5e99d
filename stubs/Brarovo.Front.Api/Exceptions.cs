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
            IReadOnlyList<string> exciseStampsEmptyVolumes = null, IReadOnlyList<(string ExciseStamp, string FsrarId)> exciseStampsUnequalFsrarIds = null)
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
        public IReadOnlyList<(string ExciseStamp, string FsrarId)> ExciseStampsUnequalFsrarIds { get; }
    }
}
