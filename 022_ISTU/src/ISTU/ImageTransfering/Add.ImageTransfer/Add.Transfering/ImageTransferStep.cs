namespace Add.Transfering
{
    /// <summary>
    /// The unlisted members are numbered in order: Stopped 0, GetImageBlockSize 1, and so on up to
    /// FinishAfterError 15. Inserting a member shifts every later value.
    /// </summary>
    public enum ImageTransferStep : byte
    {
        Stopped = 0,
        GetImageBlockSize,
        InitiateImageTransfer, //<! -часть GENTRAL инициализация 
        TransferImageBlocks,   //<! -часть GENTRAL передача блоков
        CheckCompletenessBroadcast, //<! -часть GENTRAL проверка нет ли пустых блоков (на случай широковещания)
        CheckCompleteness, //<! -часть GENTRAL проверка нет ли пустых блоков 
        VerifyImage, //<! -часть GENTRAL проверка целостности образа
        CheckImageBeforeActivation,
        ActivateImage,
        ImageSheduledToActivate,
        ClearStatus,
        SwitchClock,
        EraseImage,
        RestartClock,
        WaitImageActivateFinished,
        FinishAfterError,

        /// <summary>
        /// The aliases reuse existing values, so a switch can list each value under only one of its
        /// names.
        /// </summary>
        Start = Stopped, //<! передача не идёт (исходный шаг и шаг после завершения)
        TransferImage = InitiateImageTransfer, //<! блоки передаются
        TransferImageFinished = TransferImageBlocks, //<! все блоки переданы
        CheckImage = VerifyImage,
        PrepareForActivate = CheckImageBeforeActivation,
        ImageTransferAndActivationFinishedSuccesfully = ActivateImage
    }
}
