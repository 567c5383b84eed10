namespace Add.Transfering
{
    /// <summary>
    /// Интерфейс для работы с образом
    /// </summary>
    public interface IImageReader
    {
        /// <summary>
        /// Начать чтение образа
        /// </summary>
        /// <param name="blockSize">Размер блока</param>
        /// <param name="blockNumber">Номер блока (0 - начать чтение сначала)</param>
        /// <returns>Считанный блок</returns>
        image_block StartRead(uint blockSize, uint blockNumber);

        /// <summary>
        /// Проверяет прочитан ли последний блок в образе
        /// </summary>
        bool IsLastBlock();

        /// <summary>
        /// Получить следующий блок образа
        /// </summary>
        /// <returns>Следующий блок образа</returns>
        image_block GetNextImageBlock();

        /// <summary>
        /// Получить интересуемый блок образа
        /// </summary>
        /// <param name="blockNumber">Номер интересуемого блока</param>
        /// <param name="blockSize">Размер блока</param>
        image_block GetImageBlock(uint blockNumber, uint blockSize);

        /// <summary>
        /// Метод возвращает информацию об образе, который будет активизирован
        /// </summary>
        image_to_activate_info GetImageToActivateInfo();
    }
}
