/*
 * Assigns one integer to each plugin setting and operation, counting up from zero in declaration
 * order, and then gives most of those integers further names. An alias is only another name for a
 * primary member's number, so the two compare equal, and code that uses either name reaches the
 * same setting or operation. Because the numbers come from position, the order of the primary
 * members decides which number each name carries.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    /// <summary>
    /// Members take implicit sequential values. Inserting one shifts every later number, so new
    /// members go after ConfigureNotificationTerminals, before the aliases. SettingOrOperationAttribute
    /// refers to these values.
    /// </summary>
    public enum SettingsAndOperationsEnum
    {
        /// <summary>
        /// Takes the value 0. Each following primary member is one more, so the count ends with
        /// ConfigureNotificationTerminals at 41.
        /// </summary>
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
        /// <summary>
        /// ChestnyZnakInn is 12 and ChestnyZnakKpp is 13. Swapping these two lines would swap the
        /// setting that each of those numbers selects.
        /// </summary>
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
        /// <summary>
        /// StrongAlcoholSaleDates (34) is the only primary member with no alias below, so code can
        /// reach it only by this name or its number.
        /// </summary>
        StrongAlcoholSaleDates,
        SaleTimeNotificationInMinutes,
        SaleTimeNotificationPeriodicityInMinutes,
        SetIsSendKegBeerEgaisWriteOffActs,
        SetIsSendPackedBeerEgaisWriteOffActs,
        ShowPackedBeerMarkSalesInfo,
        SetVolumeNotificationPeriodicityInMinutes,
        /// <summary>
        /// ConfigureNotificationTerminals (41) is the last primary member. A member placed right
        /// after it takes 42 and leaves every existing number unchanged.
        /// </summary>
        ConfigureNotificationTerminals,

        // The same operations as named by the operation map of PluginOperationsButtons (and the
        // SettingOrOperation attributes) and by the settings pages.
        SetPeriodMinutesSyncNomenclature = PeriodMinutesSyncNomenclature,
        /// <summary>
        /// Two aliases can share one member. SetPeriodMinutesSyncNomenclature and
        /// SetPeriodMinutesLoadNomenclatureOperation both equal 1.
        /// </summary>
        SetPeriodMinutesLoadNomenclatureOperation = PeriodMinutesSyncNomenclature,
        /// <summary>
        /// Aliases need not follow the primary order. LoadNomenclatureOperation is 0, although it
        /// is listed after aliases of 1.
        /// </summary>
        LoadNomenclatureOperation = LoadAlcoholProducts,
        SetKegNomenclatures = SetNomenclaturesVersionWithoutTTK,
        LightAlcoholLoadBarcodesNomenclatureOperation = SetNomenclaturesVersionWithoutTTK,
        LightAlcoholLoadTTKNomenclatureOperation = SetNomenclaturesVersionWithLoadTTK,
        OperationDraftBeerDocumentsInfo = ShowDraftBeerDocuments,
        LightAlcoholSelectDocumentsOperation = ShowDraftBeerDocuments,
        OperationDraftBeerTapInfo = ShowTapInfo,
        LightAlcoholShowTapsInfoOperation = ShowTapInfo,
        OperationDraftBeerConnectKegToTap = ConnectingKegToTap,
        LightAlcoholConnectingKegToTapOperation = ConnectingKegToTap,
        LightAlcoholDisconnectingKegFromTapOperation = DisconnectingKegFromTap,
        AddTapOperation = AddTap,
        RemoveTapOperation = RemoveTap,
        EditTapOperation = EditTap,
        ShowAmountOperations = DraughtsVersionWithoutTTKBeerAmounts,
        LightAlcoholAmountOperation = DraughtsVersionWithoutTTKBeerAmounts,
        SetChestnyZnakInn = ChestnyZnakInn,
        LightAlcoholSetInnOperation = ChestnyZnakInn,
        SetChestnyZnakKpp = ChestnyZnakKpp,
        LightAlcoholSetKppOperation = ChestnyZnakKpp,
        SetFiasId = FiasId,
        LightAlcoholSetFiasIdOperation = FiasId,
        SetCertificateName = ChestnyZnakCertificateName,
        LightAlcoholSetCertificateNameOperation = ChestnyZnakCertificateName,
        SetPeriodMinutesChestnyZnakDataExchange = PeriodMinutesChestnyZnakDataExchange,
        LightAlcoholSetPeriodMinutesChestnyZnakDataExchangeOperation = PeriodMinutesChestnyZnakDataExchange,
        SetStorageDaysLimit = StorageDaysLimit,
        LightAlcoholStorageDaysLimitOperation = StorageDaysLimit,
        SetChestnyZnakAddressV3 = ChestnyZnakAddressV3,
        LightAlcholSetChestnyZnakAddressV3Operation = ChestnyZnakAddressV3,
        SetChestnyZnakAddressV4 = ChestnyZnakAddressV4,
        LightAlcholSetChestnyZnakAddressV4Operation = ChestnyZnakAddressV4,
        SetRoundingDiscount = RoundingDiscount,
        LightAlcoholSetRoundingDiscountOperation = RoundingDiscount,
        PackedBeerAlcoholLoadNomenclatureOperation = SetPackedBeerNomenclatures,
        OperationMarkCommonSalesInfoTitle = ShowCommonMarkSalesInfo,
        SetChestnyZnakInnCommonMark = ChestnyZnakInnCommonMark,
        MarkInn = ChestnyZnakInnCommonMark,
        SetCertificateNameCommonMark = ChestnyZnakCertificateNameCommonMark,
        MarkCertificateName = ChestnyZnakCertificateNameCommonMark,
        OperationMarkWithdrawal = Withdrawal,
        OperationMarkWithdrawalDocuments = ShowWithdrawalDocuments,
        /// <summary>
        /// Nomenclature names only SetStrongAlcoholNomenclatures (27), even though other
        /// nomenclature members sit at 2, 3 and 21.
        /// </summary>
        Nomenclature = SetStrongAlcoholNomenclatures,
        SetFsrarId = FsrarId,
        StrongAlcoholFSRARId = FsrarId,
        SetUtmAddress = UtmAddress,
        StrongAlcoholAddress = UtmAddress,
        OperationStrongAlcoholOpenForBottling = OpenForBottling,
        OperationStrongAlcoholInventariseLeftOvers = InventariseStrongAlcoholLeftOvers,
        OperationStrongAlcoholChangeExciseStampVolume = ChangeExciseStampVolume,
        SetStrongAlcoholSaleTimeInterval = StrongAlcoholSaleTimeInterval,
        /// <summary>
        /// SetNotificationTime and StrongAlcoholNotificationTimeInterval both equal
        /// SaleTimeNotificationInMinutes (35). SetNotificationDisplayPeriodicity on the next lines
        /// is 36.
        /// </summary>
        SetNotificationTime = SaleTimeNotificationInMinutes,
        StrongAlcoholNotificationTimeInterval = SaleTimeNotificationInMinutes,
        SetNotificationDisplayPeriodicity = SaleTimeNotificationPeriodicityInMinutes,
        StrongAlcoholNotificationDisplayPeriodicity = SaleTimeNotificationPeriodicityInMinutes,
        PackedBeerAlcoholSetIsSendKegBeerEgaisWriteOffActsOperation = SetIsSendKegBeerEgaisWriteOffActs,
        PackedBeerAlcoholSetIsSendPackedBeerEgaisWriteOffActsOperation = SetIsSendPackedBeerEgaisWriteOffActs,
        PackedBeerAlcoholShowMarkSalesInfoOperation = ShowPackedBeerMarkSalesInfo,
        StrongAlcoholVolumeNotificationInterval = SetVolumeNotificationPeriodicityInMinutes,
        /// <summary>
        /// StrongAlcoholVolumeNotificationTerminals is 41, the highest value that any name in this
        /// enum has.
        /// </summary>
        StrongAlcoholVolumeNotificationTerminals = ConfigureNotificationTerminals
    }
}
