// The host program stand-in (FrontHost): one POS terminal in a console, loading the plug-in as the host does and taking the cashier's commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.Data.DataTransferObjects;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace FrontHost
{
    /// <summary>
    /// The settings file (JSON). Paths are relative to its folder. The first of Terminals is the
    /// main terminal; TerminalId says which one this process is. The main terminal serves the
    /// others' external-operation calls on http://127.0.0.1:MainPort/. InitialConfig is the
    /// plug-in config written when the configs folder has none yet.
    /// </summary>
    internal sealed class Settings
    {
        public string GroupName { get; set; } = "Cafe";
        public List<Terminal> Terminals { get; set; }
        public Guid TerminalId { get; set; }
        public int MainPort { get; set; }
        public string Catalogue { get; set; } = "catalogue.json";
        public string DataFolder { get; set; }
        public string ConfigsFolder { get; set; }
        public string LogFile { get; set; }
        public JObject InitialConfig { get; set; }
    }

    internal static class Program
    {
        private static readonly JsonSerializerSettings Print = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore, Converters = { new StringEnumConverter() }
        };

        private static readonly Dictionary<string, (string Usage, Action<string[], string> Run)> Commands = new Dictionary<string, (string, Action<string[], string>)>();
        private static TerminalHost host;
        private static ConsoleAnswers answers;
        private static Guid current;

        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: FrontHost.exe SETTINGS.json [ConfigProperty=value ...] [certificate=CERT.pem]");
                return 2;
            }

            var settingsPath = Path.GetFullPath(args[0]);
            var settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(settingsPath));
            string Full(string path) => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(settingsPath), path));
            var terminal = settings.Terminals.Single(t => t.Id == settings.TerminalId);
            var group = new TerminalsGroup(settings.GroupName, settings.Terminals[0], settings.Terminals.Skip(1).ToArray());
            var run = Full(Path.Combine("run", terminal.Name));
            var logFile = settings.LogFile == null ? Path.Combine(run, "host.log") : Full(settings.LogFile);
            Directory.CreateDirectory(Path.GetDirectoryName(logFile));
            host = new TerminalHost(terminal, group, settings.DataFolder == null ? Path.Combine(run, "data") : Full(settings.DataFolder),
                settings.ConfigsFolder == null ? Path.Combine(run, "configs") : Full(settings.ConfigsFolder), new HostLog(logFile));
            // The catalogue file fills the host's lists (Products, Nomenclature, CashRegisters, …).
            JsonConvert.PopulateObject(File.ReadAllText(Full(settings.Catalogue)), host);
            host.PointsOfSale.AddRange(host.CashRegisters.Select(r => new PointOfSale(r)));
            host.ViewManager.Answers = answers = new ConsoleAnswers(ReadLine);
            WriteConfig(settings.InitialConfig, args.Skip(1).ToList());

            HttpListener listener = null;
            if (host.IsMainTerminal)
                listener = LoopbackTransport.Serve(host, settings.MainPort);
            else
                host.Transport = new LoopbackTransport(settings.MainPort, group.MainTerminal.Id);
            AddCommands();
            host.StartPlugin<AlcoholMarkingPlugin>();
            Console.WriteLine($"FrontHost: terminal {terminal.Name} ({(host.IsMainTerminal ? "main, serving" : "secondary, main terminal at")} http://127.0.0.1:{settings.MainPort}/), " +
                              $"data {host.DataFolder}, configs {host.ConfigsFolder}, log {logFile}. Type help.");

            string line;
            while ((line = ReadLine()) != null && line.Trim() != "quit")
                Execute(line.Trim());
            host.StopPlugin();
            listener?.Close();
            Console.WriteLine("stopped");
            return 0;
        }

        /// <summary>A line of standard input, <GS> standing for the group separator of marking codes; echoed when piped.</summary>
        private static string ReadLine()
        {
            var line = Console.ReadLine()?.Replace("<GS>", "\u001d");
            if (line != null && Console.IsInputRedirected)
                Console.WriteLine("> " + line);
            return line;
        }

        /// <summary>
        /// The plug-in config before start: the file, or InitialConfig over a new config; then each
        /// ConfigProperty=value argument, and certificate=CERT.pem naming that certificate (subject,
        /// expiration) as the signing certificate of both marking-service accounts.
        /// </summary>
        private static void WriteConfig(JObject initialConfig, List<string> assignments)
        {
            var path = Path.Combine(host.ConfigsFolder, "AlcoholMarkingPluginConfig.xml");
            if (File.Exists(path) && assignments.Count == 0 || !host.IsMainTerminal)
                return;
            var serializer = new XmlSerializer(typeof(Config));
            var config = new Config(true);
            if (File.Exists(path))
                using (var file = File.OpenRead(path))
                    config = (Config)serializer.Deserialize(file);
            else if (initialConfig != null)
                JsonConvert.PopulateObject(initialConfig.ToString(), config);
            var values = new JObject();
            foreach (var assignment in assignments.Select(a => a.Split(new[] { '=' }, 2)))
                if (assignment[0] == "certificate")
                {
                    var certificate = new X509Certificate2(assignment[1]);
                    config.CertificateName = config.CertificateNameCommonMark = certificate.Subject;
                    config.CertificateExpiration = config.CertificateCommonMarkExpiration = DateTime.Parse(certificate.GetExpirationDateString());
                }
                else
                    values[assignment[0]] = assignment[1];
            JsonConvert.PopulateObject(values.ToString(), config, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error });
            Directory.CreateDirectory(host.ConfigsFolder);
            using (var file = File.Create(path))
                serializer.Serialize(file, config);
        }

        private static void Execute(string line)
        {
            if (line.Length == 0 || line.StartsWith("#"))
                return;
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var rest = line.Substring(words[0].Length).Trim();
            try
            {
                if (!Commands.TryGetValue(words[0], out var command))
                    throw new ArgumentException($"unknown command {words[0]}; type help");
                command.Run(words.Skip(1).ToArray(), rest);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"error: {ex.GetType().Name}: {ex.Message}");
            }
        }

        private static void Add(string name, string usage, Action<string[], string> run) => Commands[name] = (usage, run);

        private static void AddCommands()
        {
            Add("help", "— this list", (a, r) => Console.WriteLine(string.Join(Environment.NewLine, Commands.Select(c => c.Key + " " + c.Value.Usage)
                .Concat(new[] { "quit — stop the plug-in and exit (so does the end of input)",
                    "(popup) — answered by the next line or a queued answer: chooser index or text; y for ok/yes; text; barcode:CODE; a number; - dismisses" }).Select(u => u.Split('—')).Select(u => $"  {u[0].Trim(),-44} {u[1].Trim()}"))));
            Add("status", "— terminal, screen, cafe session, current order, external operations", (a, r) => Console.WriteLine(
                $"{host.Terminal.Name} ({(host.IsMainTerminal ? "main" : "secondary")}), screen {host.CurrentScreen.GetType().Name} {host.CurrentScreen}, cafe session " +
                $"{(host.IsCafeSessionOpen ? "open" : "closed")} #{host.CafeSessionNumber}, current order {Current()?.Number}, {host.ExternalOperations.Count} external operations registered"));
            Add("buttons", "— the plugin-menu and order-screen buttons", (a, r) => Console.WriteLine(
                "menu: " + string.Join(" | ", host.PluginMenuButtons.Select((b, i) => $"{i}) {b}")) + Environment.NewLine +
                "order screen: " + string.Join(" | ", host.OrderEditScreenButtons.Select((b, i) => $"{i}) {b}"))));
            Add("menu", "N|CAPTION — press a plugin-menu button", (a, r) => Done(() => host.PressPluginMenuButton(Pick(host.PluginMenuButtons, r))));
            Add("orderbutton", "N|CAPTION — press an order-screen button (order open on the edit screen)", (a, r) => Done(() => host.PressOrderEditScreenButton(Pick(host.OrderEditScreenButtons, r))));
            Add("answer", "TEXT — queue the answer to a coming popup (- dismisses it)", (a, r) => Done(() => answers.Add(r)));
            Add("session", "open|close — open or close the cafe session", (a, r) => Done(() => (a[0] == "open" ? (Action)host.OpenCafeSession : host.CloseCafeSession)()));
            Add("products", "— the catalogue", (a, r) => host.Products.ForEach(p => Console.WriteLine(
                $"  {p.Number} {p.Name} {p.Price} {p.Unit} HS {p.HsCode} {(p.IsMarked ? "marked " : "")}sizes: {string.Join(", ", p.Sizes.Select(s => $"{s.Name} {s.Price}"))}")));
            Add("product", "NUMBER name|number|price VALUE — change a catalogue product and tell the plug-in (ProductChanged); a new number is also the SKU of the nomenclature rows of that stock product", (a, r) =>
            {
                var product = host.Products.First(p => p.Number == a[0]);
                var value = string.Join(" ", a.Skip(2));
                if (a[1] == "name")
                    product.Name = value;
                else if (a[1] == "price")
                    product.Price = decimal.Parse(value);
                else if (a[1] == "number")
                {
                    product.Number = value;
                    // The office's alcohol-marking rows name the stock product by its number (SKU).
                    for (var i = 0; i < host.Nomenclature.Count; i++)
                    {
                        var n = host.Nomenclature[i];
                        if (n.RawProductId == product.Id)
                            host.Nomenclature[i] = new AlcoholMarkingProduct(n.RawProductId, value, n.NameOnTap, n.SaleItemId, n.SaleItemSizeId, n.LitresInPortion, n.Comment, n.ExpirationDate, n.ProductType);
                    }
                }
                else
                    throw new ArgumentException($"unknown field {a[1]}; name, number or price");
                Done(() => host.ChangeProduct(product));
            });
            Add("order", "[TABLE|-] — create an order on a table (the first by default, - none); it becomes the current order", (a, r) =>
            {
                var tables = host.RestaurantSections.SelectMany(s => s.Tables).ToList();
                var table = a.Length == 0 ? tables.FirstOrDefault() : a[0] == "-" ? null : tables.First(t => t.Number == int.Parse(a[0]));
                Console.WriteLine($"ok order {Show(host.CreateOrder(table), true)}");
            });
            Add("open", "N — open order N on the order edit screen (it becomes the current order)", (a, r) =>
            {
                current = host.GetOrders(true).Single(o => o.Number == int.Parse(a[0])).Id;
                Done(() => host.OpenOrder(current));
            });
            Add("orders", "— the orders of this cafe session", (a, r) => host.GetOrders(true).ToList().ForEach(o => Console.WriteLine("  " + Show((Order)o, false).Replace(Environment.NewLine, Environment.NewLine + "  "))));
            Add("items", "— the current order: items and external data", (a, r) => Console.WriteLine(Show(Current(), true) + string.Concat(Current().ExternalData.Select(d => $"{Environment.NewLine}  data {d.Key}: {d.Value.Value}"))));
            Add("add", "PRODUCT [AMOUNT] [SIZE|-] [CODE ...] — add a product (number, name or id) with the marking codes scanned", (a, r) =>
            {
                var product = host.Products.First(p => p.Number == a[0] || p.Id.ToString() == a[0] || string.Equals(p.Name, a[0], StringComparison.OrdinalIgnoreCase));
                var size = a.Length > 2 && a[2] != "-" ? product.Sizes.First(s => s.Name == a[2]) : null;
                var item = host.AddItem(current, product.Id, a.Length > 1 ? decimal.Parse(a[1]) : 1, size, a.Skip(3).ToArray());
                Console.WriteLine($"ok item {Current().LiveItems.ToList().FindIndex(i => i.Id == item.Id) + 1}");
            });
            Add("amount", "ITEM AMOUNT — change an item's amount", (a, r) => Done(() => host.ChangeAmount(current, Item(a[0]).Id, decimal.Parse(a[1]))));
            Add("remove", "ITEM [REMOVALTYPE] — delete an item (a printed one with a removal type)", (a, r) => Done(() => host.DeleteItems(current, a.Length > 1 ? Removal(a[1]) : null, Item(a[0]).Id)));
            Add("print", "— send the new items to the kitchen", (a, r) => Done(() => host.PrintItems(current)));
            Add("bill", "— print the bill", (a, r) => Done(() => host.BillOrder(current)));
            Add("pay", "[TRANSFERTYPE] [ffd11] — pay the current order (Put by default); prints the cheques", (a, r) => host.PayOrder(current,
                a.Length > 0 && a[0] != "ffd11" ? (ChequeTransferType)Enum.Parse(typeof(ChequeTransferType), a[0], true) : ChequeTransferType.Put, a.Contains("ffd11")).ToList().ForEach(Show));
            Add("storno", "[REMOVALTYPE] — return the current (closed) order in full", (a, r) => Show(host.StornoOrder(current, Removal(a.FirstOrDefault()))));
            Add("return", "ITEM AMOUNT [REMOVALTYPE] — return some of an item of the current (closed) order", (a, r) =>
                Show(host.ReturnItems(current, Removal(a.ElementAtOrDefault(2)), ChequeTransferType.Put, (Item(a[0]).Id, decimal.Parse(a[1])))));
            Add("delete", "[REMOVALTYPE] — delete the current (unpaid) order", (a, r) => Done(() => host.DeleteOrder(current, Removal(a.FirstOrDefault()))));
            Add("screen", "NAME — leave for another screen", (a, r) => Done(() => host.ShowScreen(r)));
            Add("ext", "OPERATION JSON — call an external operation the plug-in registered, as another program of the host would (JSON request, JSON answer)", (a, r) =>
                Console.WriteLine("ok " + JsonConvert.SerializeObject(host.CallRegisteredOperation("AlcoholMarkingPlugin", a[0], t => t == typeof(string) && !r.Substring(a[0].Length).Trim().StartsWith("\"")
                    ? r.Substring(a[0].Length).Trim() : JsonConvert.DeserializeObject(r.Substring(a[0].Length).Trim(), t)))));
            Add("scan", "DATA — a card or code read by the reader", (a, r) => Console.WriteLine("ok taken: " + host.ScanCard(r)));
            Add("login", "PIN — log a cashier in", (a, r) => Done(() => host.Login(a[0])));
            Add("logout", "— log the cashier out", (a, r) => Done(host.Logout));
            Add("messages", "— the cashier messages the plug-in added", (a, r) => List(host.Messages));
            Add("popups", "— the popups the plug-in showed", (a, r) => List(host.ViewManager.Popups));
            Add("egais", "— the EGAIS queue calls the plug-in made", (a, r) => List(host.EgaisCalls));
            Add("log", "[N] — the last N (20) lines of the log", (a, r) => host.Log.Lines.Skip(Math.Max(0, host.Log.Lines.Count - (a.Length > 0 ? int.Parse(a[0]) : 20))).ToList().ForEach(Console.WriteLine));
            Add("wait", "SECONDS — wait (the plug-in starts and works on its own threads)", (a, r) => Done(() => Thread.Sleep(TimeSpan.FromSeconds(double.Parse(a[0])))));
            Add("waitlog", "SECONDS TEXT — wait until a log line contains TEXT", (a, r) =>
            {
                var text = r.Substring(a[0].Length).Trim();
                var until = DateTime.Now.AddSeconds(double.Parse(a[0]));
                while (!host.Log.Lines.Any(l => l.Contains(text)) && DateTime.Now < until)
                    Thread.Sleep(200);
                Console.WriteLine(host.Log.Lines.LastOrDefault(l => l.Contains(text)) ?? $"error: no log line with '{text}' yet");
            });
        }

        private static void Done(Action action)
        {
            action();
            Console.WriteLine("ok");
        }

        private static string Pick(IReadOnlyList<string> captions, string choice) =>
            int.TryParse(choice, out var index) && index >= 0 && index < captions.Count ? captions[index] : choice;

        private static Order Current() => (Order)host.TryGetOrderById(current);

        private static OrderItem Item(string number) => Current().LiveItems.ElementAt(int.Parse(number) - 1);

        private static RemovalType Removal(string choice) =>
            choice == null ? host.RemovalTypes.First() : host.RemovalTypes[host.RemovalTypes.Select(t => t.Name).ToList().IndexOf(Pick(host.RemovalTypes.Select(t => t.Name).ToList(), choice))];

        private static string Show(Order order, bool makeCurrent)
        {
            if (makeCurrent)
                current = order.Id;
            return $"{order.Number} {order.Status}{(order.Tables.FirstOrDefault() is Table table ? $" table {table.Number} ({table.RestaurantSection.Name})" : "")} sum {order.LiveItems.Sum(i => i.ResultSum)}" + string.Concat(order.LiveItems.Select((i, n) =>
                $"{Environment.NewLine}  {n + 1}) {i.Product.Name}{(i.Size == null ? "" : " " + i.Size.Name)} x {i.Amount} = {i.ResultSum}{(i.PrintTime == null ? "" : ", printed")}"));
        }

        private static void Show(ChequeResult cheque)
        {
            Console.WriteLine($"cheque {cheque.Task.DocumentType} on {cheque.CashRegister.Name}, order {cheque.Order.Number} {cheque.Order.Status}: " +
                              (cheque.Result is ErrorResult error ? "error " + error.Message : "printed"));
            cheque.Task.Sales.ForEach(s => Console.WriteLine("  " + JsonConvert.SerializeObject(s, Print)));
        }

        private static void List(IReadOnlyList<HostRecord> records)
        {
            foreach (var record in records)
                Console.WriteLine("  " + record);
            Console.WriteLine($"ok {records.Count}");
        }
    }
}
