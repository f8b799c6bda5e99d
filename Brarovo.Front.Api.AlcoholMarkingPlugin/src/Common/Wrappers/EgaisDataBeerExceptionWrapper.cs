/*
 * Creates an EgaisDataBeerException without calling any constructor, so its base Exception state
 * stays at defaults, and sets its ProductsData list through the backing field by reflection.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers;

using Brarovo.Front.Api.Exceptions;
using System;
using System.Reflection;
using System.Collections.Generic;

public sealed class EgaisDataBeerExceptionWrapper : IEgaisDataBeerExceptionWrapper
{
    private static readonly FieldInfo s_productsDataField =
        typeof(EgaisDataBeerException).GetField("<ProductsData>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;

    readonly EgaisDataBeerException _instance;

    public EgaisDataBeerExceptionWrapper()
    {
        this._instance = (EgaisDataBeerException)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(EgaisDataBeerException));
    }

    public EgaisDataBeerException Original => this._instance;

    public List<(Guid, decimal?)> ProductsData
    {
        // The getter returns the list object stored in the field, so changes made to it are seen
        // on Original.
        get => (List<(Guid, decimal?)>)s_productsDataField.GetValue(this._instance)!;
        set => s_productsDataField.SetValue(this._instance, value);
    }

    /// <summary>
    /// A null argument becomes an empty list, so Create never leaves ProductsData null.
    /// </summary>
    public static IEgaisDataBeerExceptionWrapper Create(
        List<(Guid, decimal?)>? productsData = null)
    {
        return new EgaisDataBeerExceptionWrapper
        {
            ProductsData = productsData ?? new List<(Guid, decimal?)>()
        };
    }
}
