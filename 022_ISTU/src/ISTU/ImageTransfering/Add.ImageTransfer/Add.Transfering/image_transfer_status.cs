namespace Add.Transfering
{
    /// <summary>
    /// информация о статусе операции
    /// </summary>
    public enum image_transfer_status : byte
    {
        /// <summary>
        ///передача образа не инициализирована
        /// </summary>
        Image_transfer_not_initiated,

        /// <summary>
        /// передача образа инициализирована
        /// </summary>
        Image_transfer_initiated,

        /// <summary>
        /// верификация образа инициализирована
        /// </summary>
        Image_verification_initiated,

        /// <summary>
        /// верификация образа завершилась успешно
        /// </summary>
        Image_verification_successful,

        /// <summary>
        /// ошибка верификации образа
        /// </summary>
        Image_verification_failed,

        /// <summary>
        /// активизация образа инициализирована
        /// </summary>
        Image_activation_initiated,

        /// <summary>
        /// активизация образа закончилась успешно
        /// </summary>
        Image_activation_successful,

        /// <summary>
        /// ошибка активизации образа
        /// </summary>
        Image_activation_failed
    }
}
