/*
 * Supplies a single Lazy barcode helper, obtained through Value when first read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface IFiscalRegisterHelperDependencies
	{
		Lazy<IBarcodeHelper> BarcodeHelper { get; }
	}
}
