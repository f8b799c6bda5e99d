/*
 * An immutable record of a product write-off that was sent but not yet confirmed, with its
 * volumes, earlier open-for-bottling items, draft state and terminal. The interrupted flag is set
 * through a with-copy.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
	internal sealed record UnconfirmedWriteOff(Guid ProductId, string ProductName, IReadOnlyList<(string number, decimal amount)> Volumes, DateTime OperationDate, IReadOnlyList<IOpenForBottlingEntityItem> OpenForBottlingsBeforeWriteOff, bool WasInDraftBeforeSending, Guid TerminalId)
	{
		public bool IsOwnershipInterrupted { get; init; }
	}
}
