/*
 * Holds a lazily resolved barcode helper for the fiscal register helper.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public class FiscalRegisterHelperDependencies : IFiscalRegisterHelperDependencies
	{
		/// <summary>
		/// Lets code in this assembly pass in its own Lazy instead of using the container. The
		/// argument is stored without a null check.
		/// </summary>
		internal FiscalRegisterHelperDependencies(Lazy<IBarcodeHelper> barcodeHelper)
		{
			BarcodeHelper = barcodeHelper;
		}

		public FiscalRegisterHelperDependencies()
		{
			BarcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
		}

		public Lazy<IBarcodeHelper> BarcodeHelper { get; }
	}
}
