using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Log;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Properties;
using Brarovo.Front.Api.Context;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Outputs;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.DI;
using Brarovo.Front.Api.Disposables;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.ExternalAPI.ChestnyZnak;
using Brarovo.Front.Api.UI;
using Brarovo.Framework.Configuration.Plugins;

#pragma warning disable 4014

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    /// <summary>
    /// Процессор выполнения задач работы с чеками
    /// Позволяет отменять или задерживать события, определять не задекларированные изменения (например запрет продажи для алкоголя без проверки маркировки) или реализовывать собственный флоу проведения чека
    /// </summary>
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        
    }
}
