/*
 * Carries one order sale record as a data contract whose members serialize in their fixed Order
 * numbers. It implements the entity item interface, so IsEqual can compare it field by field with
 * any other implementation of that interface, not just another DTO.
 */
#nullable enable
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class OrderSaleDataDto : IOrderSaleDataEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public Guid OrderId { get; set; }

        [DataMember(Order = 3)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 4)]
        public Guid MenuItemId { get; set; }

        /// <summary>
        /// null! only suppresses the nullable warning; the stamp stays null until something assigns
        /// it.
        /// </summary>
        [DataMember(Order = 5)]
        public string ExciseStamp { get; set; } = null!;

        [DataMember(Order = 6)]
        public DateTime? ChequeDate { get; set; }

        [DataMember(Order = 7)]
        public int ClosedVolume { get; set; }

        [DataMember(Order = 8)]
        public int CocktailsVolume { get; set; }
        
        [DataMember(Order = 9)]
        public bool IsSentToServer { get; set; }

        [DataMember(Order = 10)]
        public Guid? CashRegisterId { get; set; }

        /// <summary>
        /// Returns false for null; otherwise compares all ten properties by value, so two items
        /// with the same Id but, say, ClosedVolume 5 versus 6 or a different send flag are not
        /// equal.
        /// </summary>
        public bool IsEqual(IOrderSaleDataEntityItem orderSaleDataEntityItem)
        {
            if (orderSaleDataEntityItem == null)
            {
                return false;
            }

            return Id == orderSaleDataEntityItem.Id
                   && OrderId == orderSaleDataEntityItem.OrderId
                   && ProductId == orderSaleDataEntityItem.ProductId
                   && MenuItemId == orderSaleDataEntityItem.MenuItemId
                   && string.Equals(ExciseStamp, orderSaleDataEntityItem.ExciseStamp, StringComparison.Ordinal)
                   && Nullable.Equals(ChequeDate, orderSaleDataEntityItem.ChequeDate)
                   && ClosedVolume == orderSaleDataEntityItem.ClosedVolume
                   && CocktailsVolume == orderSaleDataEntityItem.CocktailsVolume
                   && IsSentToServer == orderSaleDataEntityItem.IsSentToServer
                   && Nullable.Equals(CashRegisterId, orderSaleDataEntityItem.CashRegisterId);
        }
    }
}
