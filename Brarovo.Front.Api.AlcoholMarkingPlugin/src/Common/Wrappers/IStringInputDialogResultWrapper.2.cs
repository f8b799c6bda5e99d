/*
 * Wraps StringInputDialogResult as Original with a settable Result string.
 */
using Brarovo.Front.Api.Data.View;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
	public interface IStringInputDialogResultWrapper
	{
		StringInputDialogResult Original { get; }

		string Result { get; set; }
	}
}
