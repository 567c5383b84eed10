using System;
namespace Add.Transfering
{
    /// <summary>
    /// Тип задания
    /// </summary>
    public enum RequestType : SByte
    {
        /// <summary>
        /// Запросить размер блока
        /// </summary>
        image_block_size = 2,

        /// <summary>
        /// Статус переданного блока
        /// </summary>
        image_transferred_blocks_status = 3,

        /// <summary>
        /// Номер первого непереданного блока
        /// </summary>
        image_first_not_transferred_block_number = 4,

        /// <summary>
        /// Разрешен ли прием образа
        /// </summary>
        image_transfer_enabled = 5,

        /// <summary>
        /// Проверить статус переданного блока с его номером
        /// </summary>
        image_transfer_status = 6,

        /// <summary>
        /// Переданная информация об блоке
        /// </summary>
        image_to_activate_info = 7,

        /// <summary>
        /// Запустить передачу образа
        /// </summary>
        image_transfer_initiate = 8,

        /// <summary>
        /// Передать блок образа
        /// </summary>
        image_block_transfer = 9,

        /// <summary>
        /// Проверить целостность образа
        /// </summary>
        image_verify = 10,

        /// <summary>
        /// Активизировать образ
        /// </summary>
        image_activate = 11 
    }
}
