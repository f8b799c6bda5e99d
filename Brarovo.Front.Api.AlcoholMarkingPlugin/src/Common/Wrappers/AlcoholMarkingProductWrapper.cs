/*
 * Holds an AlcoholMarkingProduct created without running any constructor, and every property reads
 * or writes that instance's auto-property backing field through a FieldInfo looked up once for the
 * type. Setting a wrapper property changes the wrapped object itself, so Original shows every
 * value set before or after it is handed out. Create builds a wrapper and assigns all nine
 * properties in one object initializer.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers;

using Brarovo.Front.Api.Data.DataTransferObjects;
using System;
using System.Reflection;

/// <summary>
/// Test double that builds an AlcoholMarkingProduct without its constructor and fills auto-property
/// backing fields by reflection.
/// </summary>
public sealed class AlcoholMarkingProductWrapper : IAlcoholMarkingProductWrapper
{
    /// <summary>
    /// Looks up compiler backing fields by name; if a property changes to a manual one, GetField
    /// returns null and each accessor throws.
    /// </summary>
    private static readonly FieldInfo s_rawProductIdField =
        typeof(AlcoholMarkingProduct).GetField("<RawProductId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    /// <summary>
    /// Static initializers run once for the type, so the reflection lookups are shared by every
    /// wrapper instance rather than repeated per access.
    /// </summary>
    private static readonly FieldInfo s_rawProductSkuField =
        typeof(AlcoholMarkingProduct).GetField("<RawProductSku>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_nameOnTapField =
        typeof(AlcoholMarkingProduct).GetField("<NameOnTap>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_saleItemIdField =
        typeof(AlcoholMarkingProduct).GetField("<SaleItemId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_saleItemSizeIdField =
        typeof(AlcoholMarkingProduct).GetField("<SaleItemSizeId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_litresInPortionField =
        typeof(AlcoholMarkingProduct).GetField("<LitresInPortion>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_commentField =
        typeof(AlcoholMarkingProduct).GetField("<Comment>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_expirationDateField =
        typeof(AlcoholMarkingProduct).GetField("<ExpirationDate>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_productTypeField =
        typeof(AlcoholMarkingProduct).GetField("<ProductType>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>
    /// Assigned once in the constructor and shared by all accessors, so every set lands on the same
    /// product object.
    /// </summary>
    readonly AlcoholMarkingProduct _instance;

    public AlcoholMarkingProductWrapper()
    {
        // GetUninitializedObject skips every constructor, so all fields start at their defaults
        // until set.
        this._instance = (AlcoholMarkingProduct)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(AlcoholMarkingProduct));
    }

    /// <summary>
    /// Returns the wrapped instance itself, so a reference taken early still sees later property
    /// sets made through the wrapper.
    /// </summary>
    public AlcoholMarkingProduct Original => this._instance;

    /// <summary>
    /// Unboxing casts throw if the field holds null, so value-type getters rely on the field never
    /// being null.
    /// </summary>
    public Guid RawProductId { get => (Guid)s_rawProductIdField.GetValue(this._instance)!; set => s_rawProductIdField.SetValue(this._instance, value); }

    /// <summary>
    /// Casting a null object to string succeeds, so an unset or null-assigned SKU reads back as
    /// null despite the null-forgiving operator; the same holds for NameOnTap, Comment and
    /// ProductType.
    /// </summary>
    public string? RawProductSku { get => (string)s_rawProductSkuField.GetValue(this._instance)!; set => s_rawProductSkuField.SetValue(this._instance, value); }

    public string? NameOnTap { get => (string)s_nameOnTapField.GetValue(this._instance)!; set => s_nameOnTapField.SetValue(this._instance, value); }

    public Guid SaleItemId { get => (Guid)s_saleItemIdField.GetValue(this._instance)!; set => s_saleItemIdField.SetValue(this._instance, value); }

    /// <summary>
    /// Casting a null object to Guid? yields null, and a boxed Guid unboxes into the nullable, so
    /// this getter does not throw on an unset field.
    /// </summary>
    public Guid? SaleItemSizeId { get => (Guid?)s_saleItemSizeIdField.GetValue(this._instance); set => s_saleItemSizeIdField.SetValue(this._instance, value); }

    /// <summary>
    /// The uninitialized decimal field holds 0m and is boxed on read, so the getter returns 0
    /// before any set.
    /// </summary>
    public decimal LitresInPortion { get => (decimal)s_litresInPortionField.GetValue(this._instance)!; set => s_litresInPortionField.SetValue(this._instance, value); }

    public string? Comment { get => (string)s_commentField.GetValue(this._instance)!; set => s_commentField.SetValue(this._instance, value); }

    /// <summary>
    /// Reads null until a value is set, in the same way as SaleItemSizeId.
    /// </summary>
    public long? ExpirationDate { get => (long?)s_expirationDateField.GetValue(this._instance); set => s_expirationDateField.SetValue(this._instance, value); }

    public string? ProductType { get => (string)s_productTypeField.GetValue(this._instance)!; set => s_productTypeField.SetValue(this._instance, value); }

    /// <summary>
    /// Any argument left out keeps the default or null value in the built product.
    /// </summary>
    public static IAlcoholMarkingProductWrapper Create(
        Guid rawProductId = default,
        string? rawProductSku = null,
        string? nameOnTap = null,
        Guid saleItemId = default,
        Guid? saleItemSizeId = null,
        decimal litresInPortion = 0,
        string? comment = null,
        long? expirationDate = null,
        string? productType = null)
    {
        // The initializer runs the parameterless constructor first, then each setter in the listed
        // order. For example, Create() with no arguments yields Guid.Empty for both ids, 0 litres,
        // and null for every string and nullable field.
        return new AlcoholMarkingProductWrapper
        {
            RawProductId = rawProductId,
            RawProductSku = rawProductSku,
            NameOnTap = nameOnTap,
            SaleItemId = saleItemId,
            SaleItemSizeId = saleItemSizeId,
            LitresInPortion = litresInPortion,
            Comment = comment,
            ExpirationDate = expirationDate,
            ProductType = productType
        };
    }
}
