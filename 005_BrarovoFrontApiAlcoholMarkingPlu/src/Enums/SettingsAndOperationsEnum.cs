namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    /// <summary>
    /// Members take implicit sequential values. Inserting one shifts every later number, so new
    /// members go at the end. SettingOrOperationAttribute refers to these values.
    /// </summary>
    public enum SettingsAndOperationsEnum
    {
        LoadAlcoholProducts,
        PeriodMinutesSyncNomenclature,
        SetNomenclaturesVersionWithoutTTK,
        SetNomenclaturesVersionWithLoadTTK,
        ShowDraftBeerDocuments,
        ShowTapInfo,
        ConnectingKegToTap,
        DisconnectingKegFromTap,
        AddTap,
        RemoveTap,
        EditTap,
        DraughtsVersionWithoutTTKBeerAmounts,
        ChestnyZnakInn,
        ChestnyZnakKpp,
        FiasId,
        ChestnyZnakCertificateName,
        PeriodMinutesChestnyZnakDataExchange,
        StorageDaysLimit,
        /// <summary>
        /// Two address settings, one for each API version.
        /// </summary>
        ChestnyZnakAddressV3,
        ChestnyZnakAddressV4,
        RoundingDiscount,
        SetPackedBeerNomenclatures,
        ShowCommonMarkSalesInfo,

        /// <summary>
        /// ИНН для Общей Маркировки.
        /// </summary>
        ChestnyZnakInnCommonMark,

        /// <summary>
        /// Имя сертификата Общей Маркировки.
        /// </summary>
        ChestnyZnakCertificateNameCommonMark,
        Withdrawal,
        ShowWithdrawalDocuments,
        SetStrongAlcoholNomenclatures,

        /// <summary>
        /// Идентификатор ФСРАР.
        /// </summary>
        FsrarId,

        /// <summary>
        /// Адрес УТМ.
        /// </summary>
        UtmAddress,
        OpenForBottling,
        InventariseStrongAlcoholLeftOvers,
        ChangeExciseStampVolume,
        StrongAlcoholSaleTimeInterval,
        StrongAlcoholSaleDates,
        SaleTimeNotificationInMinutes,
        SaleTimeNotificationPeriodicityInMinutes,
        SetIsSendKegBeerEgaisWriteOffActs,
        SetIsSendPackedBeerEgaisWriteOffActs,
        ShowPackedBeerMarkSalesInfo,
        SetVolumeNotificationPeriodicityInMinutes,
        ConfigureNotificationTerminals
    }
}
