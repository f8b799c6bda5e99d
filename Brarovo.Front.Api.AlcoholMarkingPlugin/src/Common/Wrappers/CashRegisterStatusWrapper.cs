/*
 * Makes a CashRegisterStatus without a constructor and exposes read-write properties that go
 * straight to its backing fields by reflection, so values set on the wrapper show up on Original;
 * Create fills all of them at once.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers;

using Brarovo.Front.Api.Data.Device.Results;
using System.Runtime.Serialization;
using System.Reflection;

public sealed class CashRegisterStatusWrapper : ICashRegisterStatusWrapper
{
    /// <summary>
    /// Field handles are resolved once when the type initializes; a name that is not found leaves
    /// null here, and any later get or set through it throws NullReferenceException.
    /// </summary>
    private static readonly FieldInfo s_ofdDocumentNumberField =
        typeof(CashRegisterStatus).GetField("<OfdDocumentNumber>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_sessionNumberField =
        typeof(CashRegisterStatus).GetField("<SessionNumber>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_serialNumberField =
        typeof(CashRegisterStatus).GetField("<SerialNumber>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_sessionStatusField =
        typeof(CashRegisterStatus).GetField("<SessionStatus>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;

    readonly CashRegisterStatus _instance;

    public CashRegisterStatusWrapper()
    {
        this._instance = (CashRegisterStatus)FormatterServices.GetUninitializedObject(typeof(CashRegisterStatus));
    }

    public CashRegisterStatus Original => this._instance;

    /// <summary>
    /// The getter unboxes the stored value; on a fresh instance the int field reads as 0.
    /// </summary>
    public int OfdDocumentNumber { get => (int)s_ofdDocumentNumberField.GetValue(this._instance)!; set => s_ofdDocumentNumberField.SetValue(this._instance, value); }

    public int SessionNumber { get => (int)s_sessionNumberField.GetValue(this._instance)!; set => s_sessionNumberField.SetValue(this._instance, value); }

    public string SerialNumber { get => (string)s_serialNumberField.GetValue(this._instance)!; set => s_serialNumberField.SetValue(this._instance, value); }

    /// <summary>
    /// SessionStatus is nullable, so a null stored value comes back as null instead of failing the
    /// cast.
    /// </summary>
    public int? SessionStatus { get => (int?)s_sessionStatusField.GetValue(this._instance); set => s_sessionStatusField.SetValue(this._instance, value); }

    /// <summary>
    /// The defaults give zero document and session numbers, serial TEST_SERIAL and no session
    /// status.
    /// </summary>
    public static ICashRegisterStatusWrapper Create(
        int ofdDocumentNumber = 0,
        int sessionNumber = 0,
        string serialNumber = "TEST_SERIAL",
        int? sessionStatus = null)
    {
        return new CashRegisterStatusWrapper()
        {
            OfdDocumentNumber = ofdDocumentNumber,
            SessionNumber = sessionNumber,
            SerialNumber = serialNumber,
            SessionStatus = sessionStatus
        };
    }
}
