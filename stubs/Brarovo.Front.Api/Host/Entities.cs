// Part of the host stand-in (Brarovo.Front.Api): the host's data, as the host program supplies it.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.Host
{
    public sealed class Terminal : ITerminal
    {
        public Terminal(string name, Guid? id = null)
        {
            Name = name;
            Id = id ?? Guid.NewGuid();
        }

        public Guid Id { get; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The terminals working together; the main one serves the others' external operations.
    /// </summary>
    public sealed class TerminalsGroup : ITerminalsGroup
    {
        public TerminalsGroup(string name, Terminal mainTerminal, params Terminal[] otherTerminals)
        {
            Name = name;
            MainTerminal = mainTerminal;
            Terminals = new List<Terminal> { mainTerminal };
            Terminals.AddRange(otherTerminals);
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public ITerminal MainTerminal { get; }
        public List<Terminal> Terminals { get; }
    }

    public sealed class User : IUser
    {
        public User(string name, string pin)
        {
            Name = name;
            Pin = pin;
        }

        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; }
        public string Pin { get; }
    }

    /// <summary>
    /// Handed out by the host for a user it authenticated.
    /// </summary>
    internal sealed class Credentials : ICredentials
    {
        public Credentials(User user) => User = user;

        public User User { get; }
    }

    public sealed class CookingPlaceType : ICookingPlaceType
    {
        public CookingPlaceType(string name) => Name = name;

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
    }

    public sealed class ProductSize : IProductSize
    {
        public ProductSize(string name, decimal? price = null)
        {
            Name = name;
            Price = price;
        }

        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; }
        /// <summary>The price of the product in this size; null keeps the product's price.</summary>
        public decimal? Price { get; }
    }

    public sealed class SimpleModifier : ISimpleModifier
    {
        public SimpleModifier(Product product, int minimumAmount)
        {
            Product = product;
            MinimumAmount = minimumAmount;
        }

        public IProduct Product { get; }
        public int MinimumAmount { get; }
    }

    /// <summary>
    /// A product of the host's menu or stock. Unit is the measuring unit's name, HsCode the TN VED
    /// code (null when the product has none), Barcodes its EAN/GTIN codes.
    /// </summary>
    public sealed class Product : IProduct
    {
        public Product(string name, decimal price = 0)
        {
            Name = name;
            Price = price;
        }

        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Number { get; set; }
        public decimal Price { get; set; }
        public string Unit { get; set; } = "pcs";
        public TimeSpan? ExpirationTime { get; set; }
        public ICookingPlaceType CookingPlaceType { get; set; }
        public List<string> Barcodes { get; } = new List<string>();
        public string HsCode { get; set; }
        public bool IsMarked { get; set; }
        public bool IsDeleted { get; set; }
        public List<ProductSize> Sizes { get; } = new List<ProductSize>();
        public List<SimpleModifier> Modifiers { get; } = new List<SimpleModifier>();

        IMeasuringUnit IProduct.MeasuringUnit => new Named(Unit);
        IReadOnlyList<IBarcodeContainer> IProduct.BarcodeContainers => Barcodes.Select(b => new Named(b)).ToList();
        IOuterEconomicActivityNomenclatureCode IProduct.OuterEconomicActivityNomenclatureCode => HsCode == null ? null : new Named(HsCode) { IsMarked = IsMarked };

        private sealed class Named : IMeasuringUnit, IBarcodeContainer, IOuterEconomicActivityNomenclatureCode
        {
            public Named(string name) => Name = name;

            public string Name { get; }
            public string Barcode => Name;
            public string OuterEanCode => Name;
            public bool IsMarked { get; set; }
        }
    }

    public sealed class DiscountType : IDiscountType
    {
        public DiscountType(string name) => Name = name;

        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; }
        public bool IsActive { get; set; } = true;
        public bool CanApplyManually { get; set; } = true;
        public bool CanApplySelectively { get; set; } = true;
        public bool DiscountByFlexibleSum { get; set; } = true;
    }

    public sealed class RemovalType : IRemovalType
    {
        public RemovalType(string name, WriteoffType writeoffType)
        {
            Name = name;
            WriteoffType = writeoffType;
        }

        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; }
        public WriteoffType WriteoffType { get; }
    }

    /// <summary>
    /// A fiscal register. ChequeNumber counts the fiscal documents it printed; its session opens
    /// and closes with the cafe session. A failing register answers nothing (ErrorResult,
    /// AgentOperationFailedException), a virtual one prints nothing.
    /// </summary>
    public sealed class CashRegister : ICashRegisterInfo
    {
        public CashRegister(string name, string serialNumber, bool isVirtual = false)
        {
            Name = name;
            SerialNumber = serialNumber;
            IsVirtual = isVirtual;
        }

        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; }
        public string SerialNumber { get; }
        public bool IsVirtual { get; }
        public bool IsFailing { get; set; }
        public int ChequeNumber { get; set; }
        public int SessionNumber { get; set; }
        public DateTime? SessionOpenedAt { get; set; }

        /// <summary>0 closed, 1 open, 2 open for more than 24 hours (expired).</summary>
        public int SessionStatus => SessionOpenedAt == null ? 0 : DateTime.Now - SessionOpenedAt.Value > TimeSpan.FromHours(24) ? 2 : 1;
    }

    /// <summary>
    /// Where the products of the given cooking place types are paid.
    /// </summary>
    public sealed class PointOfSale : IPointOfSale
    {
        public PointOfSale(CashRegister cashRegister, params CookingPlaceType[] cookingPlaceTypes)
        {
            CashRegister = cashRegister;
            CookingPlaceTypes = cookingPlaceTypes.ToList();
        }

        public Guid Id { get; } = Guid.NewGuid();
        public ICashRegisterInfo CashRegister { get; }
        public List<CookingPlaceType> CookingPlaceTypes { get; }
    }

    /// <summary>
    /// A hall of the restaurant; TableNumbers are its tables' numbers, Tables the tables.
    /// </summary>
    public sealed class RestaurantSection : IRestaurantSection
    {
        public RestaurantSection(string name) => Name = name;

        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; }
        public List<int> TableNumbers { get; } = new List<int>();
        public IEnumerable<Table> Tables => TableNumbers.Select(n => new Table(this, n));
    }

    public sealed class Table : ITable
    {
        public Table(RestaurantSection section, int number)
        {
            RestaurantSection = section;
            Number = number;
        }

        public IRestaurantSection RestaurantSection { get; }
        public int Number { get; }
    }

    public sealed class Reserve : IReserve
    {
        public Guid Id { get; } = Guid.NewGuid();
        public ReserveStatus Status { get; set; }
    }

    /// <summary>
    /// What the host's EGAIS data knows of an excise stamp: the product and bottle volume (ml)
    /// it was registered with, to which FSRAR id, and whether its volume is used up.
    /// </summary>
    public sealed class EgaisMark
    {
        public EgaisMark(string exciseStamp, string fsrarId, Guid productId, int volume)
        {
            ExciseStamp = exciseStamp;
            FsrarId = fsrarId;
            ProductId = productId;
            Volume = volume;
        }

        public string ExciseStamp { get; }
        public string FsrarId { get; }
        public Guid ProductId { get; }
        public int Volume { get; }
        public bool IsEmpty { get; set; }
    }

    /// <summary>
    /// A popup, a cashier message or an EGAIS queue call the plug-in made, kept for inspection.
    /// </summary>
    public sealed class HostRecord
    {
        public HostRecord(string kind, string title, string text, object data = null)
        {
            Kind = kind;
            Title = title;
            Text = text;
            Data = data;
        }

        /// <summary>Popup kind (ShowErrorPopup, ShowOkPopup, …), message level (Error, Notification, Warning) or EGAIS call name.</summary>
        public string Kind { get; }
        /// <summary>Popup title, message sender, or the FSRAR id of an EGAIS call.</summary>
        public string Title { get; }
        public string Text { get; }
        /// <summary>The call's data (EGAIS calls) or the chooser's items (popups).</summary>
        public object Data { get; }

        public override string ToString() => $"{Kind}: {Title}: {Text}";
    }
}
