/*
 * Produces CardScannedEventArgs carrying given card data: the instance is made without a
 * constructor, and Data is written into its backing field by reflection.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers;

using Brarovo.Front.Api.Data.Device;
using System.Reflection;

public sealed class CardScannedEventArgsWrapper : ICardScannedEventArgsWrapper
{
    /// <summary>
    /// Looked up once per process; if the name is not found the field is null and the first SetData
    /// throws NullReferenceException.
    /// </summary>
    private static readonly FieldInfo s_dataField =
        typeof(CardScannedEventArgs).GetField("<Data>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;

    readonly CardScannedEventArgs _instance;

    public CardScannedEventArgsWrapper()
    {
        this._instance = (CardScannedEventArgs)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(CardScannedEventArgs));
    }

    public CardScannedEventArgs Original => this._instance;

    public void SetData(string data)
    {
        s_dataField.SetValue(this._instance, data);
    }

    public static CardScannedEventArgs Create(string data)
    {
        var wrapper = new CardScannedEventArgsWrapper();

        wrapper.SetData(data);

        return wrapper.Original;
    }
}
