/*
 * Wraps EgaisDataException as Original and accepts two separate excise stamp lists through their
 * own setters.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
	public interface IEgaisDataExceptionWrapper
	{
		EgaisDataException Original { get; }

		void SetExciseStamps(List<string> stamps);
		void SetExciseStampsEmptyVolumes(List<string> stamps);
	}
}
