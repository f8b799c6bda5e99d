/*
 * Hands out a CashRegisterChequeExtensions made without running a constructor, so all its fields
 * are at their defaults; the constructor is private, so Create is the only way to get one.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers;

using Brarovo.Front.Api.Data.Device;
using System.Runtime.Serialization;

public sealed class CashRegisterChequeExtensionsWrapper : ICashRegisterChequeExtensionsWrapper
{
    CashRegisterChequeExtensionsWrapper()
    {
        this.Original = (CashRegisterChequeExtensions)FormatterServices.GetUninitializedObject(typeof(CashRegisterChequeExtensions));
    }

    public CashRegisterChequeExtensions Original { get; }

    public static CashRegisterChequeExtensionsWrapper Create()
    {
        return new CashRegisterChequeExtensionsWrapper();
    }
}
