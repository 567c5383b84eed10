using System;
namespace Add.Transfering
{
    /// <summary>
    /// Интерфейс описывающей объект, выполняющий передачу образа
    /// </summary>
    public interface IImageTransfer
    {
        /// <summary>
        /// Начать процесс обновления, итоговым действием будет или перезапуск ПУ или переход к 
        /// новому приложению
        /// 
        /// При начале операции программа определяет имеет ли смысл делать обновление 
        /// на текущей прошивке, также определяет на сколько успешно была завершена предыдущая операция
        /// (если она была), если остановка на той же версии вряд ли успешно завершится операция - 
        /// выбрасывается исключение
        /// </summary>
        void Start(bool forceStart);

        /// <summary>
        /// Остановить процесс обновления. 
        /// </summary>
        void Stop(bool requestDeviceInfo = true);

        /// <summary>
        /// Событие срабатывает на каждый выполненный шаг с сохранением результата выполнения этого шага
        /// </summary>
        event EventHandler<StepEventArgs> OnStep;

        /// <summary>
        /// Событие проихсодит на каждом передаваемом блоке
        /// </summary>
        event EventHandler<BlocksTransferEventArgs> OnBlockTransfer;

        /// <summary>
        /// Событие, возникающее при ошибке
        /// </summary>
        event EventHandler<ErrorEventArgs> OnError;
    }
}
