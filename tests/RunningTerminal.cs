using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations;
using Brarovo.Front.Api.Data.DataTransferObjects;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Host;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// A main terminal of the host stand-in running the plug-in as the host starts it, on a
    /// temporary data and configs folder, with a config file written before the start and a small
    /// catalogue: a draught beer (keg and 0.5 l portion), a strong alcohol (bottle, 50 ml portion
    /// and a cocktail of 40 ml), and a marked water. The constructor returns once the start is over
    /// (all external operations registered).
    /// </summary>
    public sealed class RunningTerminal : IDisposable
    {
        public const string FsrarId = "030000000001";
        /// <summary>A keg's marking code: 01 + GTIN + 21 + serial, GS, crypto tail.</summary>
        public const string KegMark = "0104600000000001215kegA1\u001d93abcd";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "amp-terminal-" + Guid.NewGuid().ToString("N"));

        public RunningTerminal(Config config, Action<RunningTerminal> beforeStart = null)
        {
            var main = new Terminal("Bar");
            Host = new TerminalHost(main, new TerminalsGroup("Cafe", main, new Terminal("Hall")), Path.Combine(folder, "data"), Path.Combine(folder, "configs"))
            {
                Users = { new User("Admin", "1111") },
                CashRegisters = { Register },
                RemovalTypes = { NoWriteOff }
            };
            Host.Products.AddRange(new[] { BeerKeg, Beer, VodkaBottle, Vodka, Cocktail, Water });
            Host.Nomenclature.Add(new AlcoholMarkingProduct(BeerKeg.Id, "K-1", "Lager", Beer.Id, null, 0.5m, null, null, "DRAUGHT_BEER"));
            Host.Nomenclature.Add(new AlcoholMarkingProduct(VodkaBottle.Id, "V-1", "Vodka 0.7", Vodka.Id, null, 0.05m, null, null, "LIQUOR"));
            Host.Nomenclature.Add(new AlcoholMarkingProduct(VodkaBottle.Id, "V-1", "Vodka 0.7", Cocktail.Id, null, 0.04m, null, null, "COCKTAIL_LIQUOR"));
            // The register has printed documents already: the plug-in refuses a register reporting 0.
            Register.ChequeNumber = 40;
            beforeStart?.Invoke(this);

            Directory.CreateDirectory(Host.ConfigsFolder);
            using (var file = File.Create(Path.Combine(Host.ConfigsFolder, "AlcoholMarkingPluginConfig.xml")))
                new XmlSerializer(typeof(Config)).Serialize(file, config);
            Host.StartPlugin<AlcoholMarkingPlugin>();
            var operations = typeof(ExternalPluginOperationNames).GetFields(BindingFlags.Public | BindingFlags.Static).Length;
            WaitFor(() => Host.ExternalOperations.Count == operations, 30);
        }

        public TerminalHost Host { get; }
        public CashRegister Register { get; } = new CashRegister("KKT-1", "0001234567");
        public RemovalType NoWriteOff { get; } = new RemovalType("Guest refused", WriteoffType.None);
        public Product BeerKeg { get; } = new Product("Lager keg 30 l") { Unit = "л" };
        public Product Beer { get; } = new Product("Lager 0.5", 250m);
        public Product VodkaBottle { get; } = new Product("Vodka 0.7 l") { Barcodes = { "4600000000003" } };
        public Product Vodka { get; } = new Product("Vodka 50 ml", 300m);
        /// <summary>A cocktail with 40 ml of the vodka by its tech card.</summary>
        public Product Cocktail { get; } = new Product("Vodka tonic", 350m);
        /// <summary>Marked goods sold by GTIN: its TN VED code is in a group and it is not marked by the host itself.</summary>
        public Product Water { get; } = new Product("Still water 0.5", 90m) { HsCode = "2201101100" };

        /// <summary>The plug-in's own services, as its container holds them (the DB, the config).</summary>
        public static T Resolve<T>() => ContainerService.Instance.Resolve<T>();

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(seconds))
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>Answers the next popups, in order.</summary>
        public void Answer(params object[] answers) => Host.ViewManager.Answers = new ScriptedAnswers(answers);

        /// <summary>Opens an order on the order edit screen and adds the products (one unit each).</summary>
        public Order Order(params Product[] products)
        {
            if (!Host.IsCafeSessionOpen)
                Host.OpenCafeSession();
            var order = Host.CreateOrder();
            Host.OpenOrder(order.Id);
            foreach (var product in products)
                Host.AddItem(order.Id, product.Id, 1);
            return (Order)Host.GetOrderById(order.Id);
        }

        public string ExternalData(Guid orderId, string key) => Host.TryGetOrderExternalDataByKey(Host.GetOrderById(orderId), key);

        public void Dispose()
        {
            Host.StopPlugin();
            ContainerService.Instance.Dispose();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
