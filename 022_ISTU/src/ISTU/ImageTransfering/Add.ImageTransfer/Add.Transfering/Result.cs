namespace Add.Transfering
{
    /// <summary>
    /// Numbered implicitly: success 0, temporary_failure 1, other_reason 2. Reordering the members
    /// changes the numbers.
    /// </summary>
    public enum Result : int
    {
        /// <summary>
        /// Успешно завершено
        /// </summary>
        success,

        /// <summary>
        /// Во время задания произошла временная ошибка, задание надо выполнить позже
        /// </summary>
        temporary_failure,

        /// <summary>
        /// Ошибка, если задания выполнить нельзя
        /// </summary>
        other_reason
    }
}
