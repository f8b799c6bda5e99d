/*
 * Declares typed GET and POST calls against a chosen base address, authenticated by INN and
 * certificate. The logContent flag defaults to true.
 */
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces
{
	internal interface IHttpCallService
	{
		Task<TResult> GetAsync<TResult>(string url, BaseAddress baseAddress, string inn, CertificateConfigModel certificate, bool logContent = true);
		Task<TResult> PostAsync<TResult, TObjectToSerialize>(TObjectToSerialize objectToSerialize, string url, BaseAddress baseAddress, string inn, CertificateConfigModel certificate, bool logContent = true);
	}
}
