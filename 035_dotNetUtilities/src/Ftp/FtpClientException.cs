namespace Add.Utilities.Ftp
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Runtime.Serialization;
#pragma warning disable 1591

    /// <summary>
    /// Исключение ftp операции
    /// </summary>
    [Serializable]
    public class FtpClientException : Exception
    {
        /// <summary>
        /// Undefined unless a constructor that takes a status code is used.
        /// </summary>
        public FtpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Инициализации класса
        /// </summary>
        public FtpClientException()
        {
            StatusCode = FtpStatusCode.Undefined;
        }

        /// <summary>
        /// Инициализации класса
        /// </summary>
        /// <param name="message">Сообщение об ошибки</param>
        public FtpClientException(string message)
            : this(FtpStatusCode.Undefined, message)
        {
        }

        /// <summary>
        /// Инициализации класса
        /// </summary>
        /// <param name="statusCode">Код статуса</param>
        /// <param name="message">Сообщение об ошибки</param>
        public FtpClientException(FtpStatusCode statusCode, string message)
            : base(message)
        {
            // Message is used as is, not as a format, so it may contain braces.
            StatusCode = statusCode;
        }

        /// <summary>
        /// Инициализации класса
        /// </summary>
        /// <param name="innerException">Ошибка, которая вызвала данную</param>
        /// <param name="statusCode">Код статуса</param>
        /// <param name="message">Сообщение об ошибки</param>
        public FtpClientException(Exception innerException, FtpStatusCode statusCode, string message)
            : base(message, innerException)
        {
            // Message is used as is, not as a format, so it may contain braces.
            StatusCode = statusCode;
        }

        /// <summary>
        /// Инициализации класса
        /// </summary>
        /// <param name="format">Формат сообщение об ошибки</param>
        /// <param name="args">Аргументы сообщения об ошибки</param>
        public FtpClientException(string format, params object[] args)
            : this(FtpStatusCode.Undefined, format, args)
        {
        }

        /// <summary>
        /// Инициализации класса
        /// </summary>
        /// <param name="statusCode">Код статуса</param>
        /// <param name="format">Формат сообщение об ошибки</param>
        /// <param name="args">Аргументы сообщения об ошибки</param>
        public FtpClientException(FtpStatusCode statusCode, string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
            // Formatted with InvariantCulture, so numbers in args don't depend on the thread's
            // culture. Values such as paths belong in args rather than in format, because braces
            // in format make string.Format throw.
            StatusCode = statusCode;
        }

        /// <summary>
        /// Инициализации класса
        /// </summary>
        /// <param name="innerException">Ошибка, которая вызвала данную</param>
        /// <param name="format">Формат сообщение об ошибки</param>
        /// <param name="args">Аргументы сообщения об ошибки</param>
        public FtpClientException(Exception innerException, string format, params object[] args)
            : this(innerException, FtpStatusCode.Undefined, format, args)
        {
        }

        /// <summary>
        /// Инициализации класса
        /// </summary>
        /// <param name="innerException">Ошибка, которая вызвала данную</param>
        /// <param name="statusCode">Код статуса</param>
        /// <param name="format">Формат сообщение об ошибки</param>
        /// <param name="args">Аргументы сообщения об ошибки</param>
        public FtpClientException(Exception innerException, FtpStatusCode statusCode, string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args), innerException)
        {
            // CheckException passes a parsed reply code here. Example: "550" becomes
            // FtpStatusCode.ActionNotTakenFileUnavailable.
            StatusCode = statusCode;
        }

        /// <summary>
        /// Инициализации класса
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected FtpClientException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
