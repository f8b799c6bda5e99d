using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    /// <summary>
    /// Операции с базой данных, относящиеся к импорту и выгрузке в Честный Знак документов продажи по Общей Маркировке.
    /// </summary>
    public interface ICommonMarkDbOperations
    {
        /// <summary>
        /// Получить все запросы на выгрузку в Честный Знак документов продажи продуктов товарных групп, отличных от алкоголя.
        /// </summary>
        List<ICommonMarkSaleEntityItem> GetCommonMarkSales();

        /// <summary>
        /// Создать новый запрос на выгрузку в Честный Знак документов продажи продуктов товарных групп, отличных от алкоголя, с условиями группировки.
        /// </summary>
        void CreateCommonMarkSale(
            string gtin,
            Guid productId,
            decimal amount,
            DateTime saleDateTime,
            Guid orderId,
            string chequeNumber,
            string cafeSessionNumber,
            string productGroup);

        /// <summary>
        /// Обновить идентификаторы документов продаж.
        /// </summary>
        void UpdateCommonMarkSalesDocumentId(List<(Guid saleId, Guid documentId)> chequesAndDocumentIds);

        /// <summary>
        /// Удалить запросы на выгрузку в Честный Знак документов продажи продуктов товарных групп, отличных от алкоголя.
        /// </summary>
        void RemoveCommonMarkSales(IReadOnlyCollection<Guid> saleIds);

        /// <summary>
        /// Удалить информацию о продаже по марке из базы.
        /// </summary>
        void RemoveCommonMarkSale(
            string gtin,
            Guid productId,
            decimal amount,
            Guid orderId,
            string cafeSessionNumber);

        /// <summary>
        /// Получить все информации о документах ввода в оборот (дают возможность продавать) продуктов товарных групп, отличных от алкоголя.
        /// </summary>
        List<IChestnyZnakOsuDocumentEntityItem> GetAllOsuDocuments();

        /// <summary>
        /// Добавить новую информацию о документе ввода в оборот (дает возможность продавать) продуктов товарных групп, отличных от алкоголя.
        /// </summary>
        Guid CreateNewOsuDocument(DateTime creationDateTime, string productGroup);

        /// <summary>
        /// Принять документ ввода в оборот (дает возможность продавать) продуктов товарных групп, отличных от алкоголя.
        /// </summary>
        void UpdateOsuDocumentStateAndChestnyZnakDocumentId(
            Guid documentId,
            ChestnyZnakDocumentInfoState newState,
            Guid chestnyZnakDocumentId);

        /// <summary>
        /// Установить статус документа ввода в оборот (дает возможность продавать) продуктов товарных групп, отличных от алкоголя в "Создание неуспешно".
        /// </summary>
        void UpdateOsuDocumentStateAndErrorDescriptionDocument(
            Guid documentId,
            ChestnyZnakDocumentInfoState newState,
            string errorDescription);

        /// <summary>
        /// Обновить статус документа ввода в оборот (дает возможность продавать) продуктов товарных групп, отличных от алкоголя.
        /// </summary>
        void UpdateStateOsuDocument(
            Guid documentId,
            ChestnyZnakDocumentInfoState newState);

        /// <summary>
        /// Обновить дату и время запроса на создание документа ввода в оборот (дает возможность продавать) продуктов товарных групп, отличных от алкоголя.
        /// </summary>
        void UpdateOsuDocumentRequestDateTime(Guid documentId);

        /// <summary>
        /// Удалить информации о документах ввода в оборот (дают возможность продавать) продуктов товарных групп, отличных от алкоголя.
        /// </summary>
        void RemoveOsuDocuments(IReadOnlyCollection<Guid> documentIds);

        /// <summary>
        /// Получить все информации о документах вывода из оборота, отличных от алкоголя, и всех не созданных, но нужное выводить из оборота.
        /// </summary>
        List<IChestnyZnakWithdrawalDocumentEntityItem> GetAllWithdrawalDocuments();

        /// <summary>
        /// Создать новый запрос на выгрузку в Честный Знак документов вывода из оборота, отличных от алкоголя.
        /// </summary>
        void CreateWithdrawalDocument(
            DateTime creationDateTime,
            WithdrawalReason withdrawalReason,
            ProductGroup productGroup,
            string markCodes);

        /// <summary>
        /// Принять документ вывода из оборота продуктов в товарной группе не алкоголя.
        /// </summary>
        void UpdateWithdrawalDocumentStateAndChestnyZnakDocumentId(
            Guid documentId,
            ChestnyZnakDocumentInfoState newState,
            Guid chestnyZnakDocumentId);

        /// <summary>
        /// Установить статус документа вывода из оборота (дает возможность списания) продуктов товарных групп, отличных от алкоголя в "Создание неуспешно".
        /// </summary>
        void UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(
            Guid documentId,
            ChestnyZnakDocumentInfoState newState,
            string errorDescription);

        /// <summary>
        /// Обновить статус документа вывода из оборота (дает возможность списания) продуктов товарных групп, отличных от алкоголя.
        /// </summary>
        void UpdateStateWithdrawalDocument(
            Guid documentId,
            ChestnyZnakDocumentInfoState newState);

        /// <summary>
        /// Обновить дату и время запроса на создание документа вывода из оборота (дает возможность списания) продуктов товарных групп, отличных от алкоголя.
        /// </summary>
        void UpdateWithdrawalDocumentRequestDateTime(Guid documentId);

        /// <summary>
        /// Удалить информации о документах вывода из оборота (дают возможность списания) продуктов товарных групп, отличных от алкоголя.
        /// </summary>
        void RemoveWithdrawalDocuments(IReadOnlyCollection<Guid> documentIds);
    }
}
