/*
 * Performs FTP operations against one server through command objects that run on a client from the
 * NetFtpClient library. Most operations come in three forms. BeginX creates a command, resolves
 * the path against the base URI and starts it on a client the caller supplies. EndX passes the
 * IAsyncResult to EndFtpCommand, which waits for the result and disposes the command. The
 * synchronous X creates a fresh client with CreateClient, calls BeginX then EndX, and disposes the
 * client. The base URI, credentials, passive and keep-alive flags and timeouts are shared settings
 * that CreateClient reads each time it builds a client.
 */
namespace Add.Utilities.Ftp
{
    using System;
    using Add.Utilities.Ftp.FtpCommands;
    using System.IO;
    using System.Net;
    using NetFtpClient;

#pragma warning disable 1591
    /// <summary>
    /// Реализация FTP клиента
    /// </summary>
    public class FtpClient
    {
        /// <summary>
        /// Always true, so every transfer started here requests the binary data type rather than
        /// ASCII.
        /// </summary>
        private readonly bool _binary = true;
        /// <summary>
        /// Chunk size in bytes used when copying a source stream into the upload stream.
        /// </summary>
        private readonly int _bufferSize = 1024;
        private readonly string _password;
        private readonly char _uriSeparatorChar = '/';
        private readonly string _userName;
        /// <summary>
        /// The four connection timeouts default to 15 seconds. They are reachable only through
        /// private properties, so callers cannot change them. CreateClient converts them to
        /// milliseconds.
        /// </summary>
        private TimeSpan _connectTimeout = TimeSpan.FromSeconds(15);
        private TimeSpan _dataConnectionConnectTimeout = TimeSpan.FromSeconds(15);
        private TimeSpan _dataConnectionReadTimeout = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Volatile because the flags may be set on one thread while another builds a client. They
        /// take effect at the next CreateClient call, not on clients already created.
        /// </summary>
        private volatile bool _keepAlive;
        private volatile bool _passive = true;
        private TimeSpan _readTimeout = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Only the host and port reach the network client; the path serves as the prefix for every
        /// remote path passed to the commands.
        /// </summary>
        private Uri _baseUri;

        /// <summary>
        /// Uses the standard FTP port 21.
        /// </summary>
        public FtpClient(IPAddress ipAddress, string baseDirectory, string userName, string password)
            : this(ipAddress, baseDirectory, 21, userName, password)
        {
        }

        public FtpClient(IPAddress ipAddress, string baseDirectory, ushort port, string userName, string password)
            : this(new UriBuilder("ftp", ipAddress.ToString(), port, baseDirectory).Uri, userName, password)
        {
        }

        /// <summary>
        /// Инициализация FtpClient
        /// </summary>
        /// <param name="baseUri">Uri FTP сервера</param>
        /// <param name="userName">Пользователь FTP</param>
        /// <param name="password">Пароль для входа на FTP</param>
        public FtpClient(Uri baseUri, string userName, string password)
        {
            // Guarded because CombineUri and CreateClient dereference the base URI on every
            // operation.
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }

            _baseUri = baseUri;
            _userName = userName;
            _password = password;
        }

        /// <summary>
        /// Если true, то включается пассивный режим
        /// </summary>
        public bool Passive
        {
            get { return _passive; }
            set { _passive = value; }
        }

        /// <summary>
        /// Если true, то включается keep alive
        /// </summary>
        public bool KeepAlive
        {
            get { return _keepAlive; }
            set { _keepAlive = value; }
        }

        /// <summary>
        /// Базовый Uri для работы ftp клиента
        /// </summary>
        public Uri Uri
        {
            get { return _baseUri; }
            // A change applies to later operations only; clients that already exist keep the host
            // and port they were given.
            set { _baseUri = value; }
        }

        /// <summary>
        /// Тайм-аут подключения в мс
        /// </summary>
        private TimeSpan ConnectTimeout
        {
            get { return _connectTimeout; }
            set { _connectTimeout = value; }
        }

        /// <summary>
        /// Тайм-аут чтения в мс
        /// </summary>
        private TimeSpan ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        /// <summary>
        /// Тайм-аут подключения для подключения передачи данных в мс
        /// </summary>
        private TimeSpan DataConnectionConnectTimeout
        {
            get { return _dataConnectionConnectTimeout; }
            set { _dataConnectionConnectTimeout = value; }
        }

        /// <summary>
        /// Тайм-аут чтения для подключения передачи данных в мс
        /// </summary>
        private TimeSpan DataConnectionReadTimeout
        {
            get { return _dataConnectionReadTimeout; }
            set { _dataConnectionReadTimeout = value; }
        }

        /// <summary>
        /// Метод для установки корневой директории
        /// </summary>
        /// <param name="dirPath">Путь до директории</param>
        public void SetBaseDirectory(string dirPath)
        {
            // Keeps the scheme, host and port and replaces only the path. A null path becomes
            // empty, which points to the server root.
            _baseUri = new UriBuilder(_baseUri.Scheme, _baseUri.Host, _baseUri.Port, dirPath ?? string.Empty).Uri;
        }

        public string GetBasePath()
        {
            // Returns the full URI string, including scheme and host, not just the directory.
            return _baseUri.ToString();
        }

        #region Проверка соединения

        /// <summary>
        /// The caller owns the client and must keep it open until the matching End call returns.
        /// </summary>
        public IAsyncResult BeginCheckConnection(IFtpClient client, AsyncCallback callback, object state)
        {
            var command = new CheckConnectionCommand();
            command.Begin(client, callback, state);
            return command;
        }

        public void EndCheckConnection(IAsyncResult asyncResult)
        {
            EndFtpCommand<CheckConnectionCommand>(asyncResult);
        }

        /// <summary>
        /// Проверка соединения с FTP сервером
        /// </summary>
        /// <returns>Нет ошибок</returns>
        public bool CheckConnection()
        {
            bool retVal;
            try
            {
                using (IFtpClient client = CreateClient())
                {
                    EndCheckConnection(BeginCheckConnection(client, null, null));
                }

                // Reached only when End completed without an error.
                retVal = true;
            }
            catch (FtpClientException)
            {
                // Only FtpClientException turns into false. Any other exception, including one
                // thrown by CreateClient, propagates to the caller.
                retVal = false;
            }

            return retVal;
        }

        #endregion

        #region Работа с каталогами

        /// <summary>
        /// Создание директории
        /// </summary>
        /// <param name="dirPath">Путь до директории</param>
        public IAsyncResult BeginMakeDirectory(IFtpClient client, string dirPath, AsyncCallback callback, object state)
        {
            var command = new CreateDirectoryCommand();
            command.Begin(client, CombineUri(dirPath).AbsolutePath, callback, state);
            return command;
        }

        public void EndMakeDirectory(IAsyncResult asyncResult)
        {
            EndFtpCommand<CreateDirectoryCommand, string>(asyncResult);
        }

        /// <summary>
        /// Создание директории
        /// </summary>
        /// <param name="dirPath">Путь до директории</param>
        public void MakeDirectory(string dirPath)
        {
            // Each synchronous call uses its own client instance and disposes it when the call
            // ends, even if End throws.
            using (IFtpClient client = CreateClient())
            {
                EndMakeDirectory(BeginMakeDirectory(client, dirPath, null, null));
            }
        }

        public IAsyncResult BeginDirectoryExist(IFtpClient client, string dirPath, AsyncCallback callback, object state)
        {
            var command = new DirectoryExistsCommand();
            command.Begin(client, CombineUri(dirPath).AbsolutePath, callback, state);
            return command;
        }

        /// <summary>
        /// Returns the command's result. The command is disposed afterwards, whether End returned
        /// or threw.
        /// </summary>
        public bool EndDirectoryExist(IAsyncResult asyncResult)
        {
            return EndFtpCommand<DirectoryExistsCommand, string, bool>(asyncResult);
        }

        /// <summary>
        /// Проверка существования директории
        /// </summary>
        /// <param name="dirPath">Путь до директории</param>
        /// <returns>true - если существует</returns>
        public bool DirectoryExist(string dirPath)
        {
            using (IFtpClient client = CreateClient())
            {
                return EndDirectoryExist(BeginDirectoryExist(client, dirPath, null, null));
            }
        }

        public IAsyncResult BeginDeleteDirectory(IFtpClient client, string dirPath, AsyncCallback callback, object state)
        {
            var command = new DeleteDirectoryCommand();
            command.Begin(client, CombineUri(dirPath).AbsolutePath, callback, state);
            return command;
        }

        public void EndDeleteDirectory(IAsyncResult asyncResult)
        {
            EndFtpCommand<DeleteDirectoryCommand, string>(asyncResult);
        }

        /// <summary>
        /// Удаление директории
        /// </summary>
        /// <param name="dirPath">Путь до директории</param>
        public void DeleteDirectory(string dirPath)
        {
            using (IFtpClient client = CreateClient())
            {
                EndDeleteDirectory(BeginDeleteDirectory(client, dirPath, null, null));
            }
        }

        public IAsyncResult BeginGetListing(IFtpClient client, string dirPath, AsyncCallback callback, object state)
        {
            var command = new GetListingCommand();
            command.Begin(client, CombineUri(dirPath).AbsolutePath, callback, state);
            return command;
        }

        public IFtpListItem[] EndGetListing(IAsyncResult asyncResult)
        {
            return EndFtpCommand<GetListingCommand, string, IFtpListItem[]>(asyncResult);
        }

        /// <summary>
        /// Получение списка файлов и каталогов
        /// </summary>
        /// <param name="dirPath">Путь до каталога</param>
        /// <returns>Список файлов и каталогов</returns>
        public IFtpListItem[] GetListing(string dirPath)
        {
            using (IFtpClient client = CreateClient())
            {
                return EndGetListing(BeginGetListing(client, dirPath, null, null));
            }
        }

        #endregion

        #region Работа с файлами

        public IAsyncResult BeginFileExists(IFtpClient client, string fileName, AsyncCallback callback, object state)
        {
            var command = new FileExistsCommand();
            command.Begin(client, CombineUri(fileName).AbsolutePath, callback, state);
            return command;
        }

        public bool EndFileExists(IAsyncResult asyncResult)
        {
            return EndFtpCommand<FileExistsCommand, string, bool>(asyncResult);
        }

        /// <summary>
        /// Проверка существования файла
        /// </summary>
        /// <param name="fileName">Путь до файла на FTP сервере</param>
        /// <returns></returns>
        public bool FileExists(string fileName)
        {
            using (IFtpClient client = CreateClient())
            {
                return EndFileExists(BeginFileExists(client, fileName, null, null));
            }
        }

        public IAsyncResult BeginGetFileSize(IFtpClient client, string fileName, AsyncCallback callback, object state)
        {
            var command = new GetFileSizeCommand();
            command.Begin(client, CombineUri(fileName).AbsolutePath, callback, state);
            return command;
        }

        public long EndGetFileSize(IAsyncResult asyncResult)
        {
            return EndFtpCommand<GetFileSizeCommand, string, long>(asyncResult);
        }

        /// <summary>
        /// Получить размер файла
        /// </summary>
        /// <param name="fileName">Путь до файла на FTP сервере</param>
        /// <returns></returns>
        public long GetFileSize(string fileName)
        {
            using (IFtpClient client = CreateClient())
            {
                return EndGetFileSize(BeginGetFileSize(client, fileName, null, null));
            }
        }

        public IAsyncResult BeginDeleteFile(IFtpClient client, string fileName, AsyncCallback callback, object state)
        {
            var command = new DeleteFileCommand();
            command.Begin(client, CombineUri(fileName).AbsolutePath, callback, state);
            return command;
        }

        public void EndDeleteFile(IAsyncResult asyncResult)
        {
            EndFtpCommand<DeleteFileCommand, string>(asyncResult);
        }

        /// <summary>
        /// Удаление файла
        /// </summary>
        /// <param name="remoteFileName">Путь до файла на FTP сервере</param>
        public void DeleteFile(string remoteFileName)
        {
            using (IFtpClient client = CreateClient())
            {
                EndDeleteFile(BeginDeleteFile(client, remoteFileName, null, null));
            }
        }

        /// <summary>
        /// Скачивание файла
        /// </summary>
        /// <param name="fileName">Имя файла например /dir/file </param>
        /// <param name="localFilePath">Локальный путь с именем файла куда сохранить</param>
        public void DownloadFile(string fileName, string localFilePath)
        {
            // FileMode.Create creates the local file, or truncates an existing one, before any
            // data is requested from the server.
            using (var destStream = new FileStream(localFilePath, FileMode.Create))
            {
                DownloadFile(fileName, destStream);
            }
        }

        public IAsyncResult BeginDownloadFile(IFtpClient client, string fileName, Stream destStream, AsyncCallback callback,
                                              object state)
        {
            var command = new ReadToStreamCommand();
            // This method does not close destStream; the stream's owner closes it.
            command.Begin(client, CombineUri(fileName).AbsolutePath, destStream,
                          _binary ? FtpDataType.Binary : FtpDataType.ASCII, callback, state);
            return command;
        }

        public void EndDownloadFile(IAsyncResult asyncResult)
        {
            EndFtpCommand<ReadToStreamCommand, string, Stream>(asyncResult);
        }

        /// <summary>
        /// Скачивание файла
        /// </summary>
        /// <param name="fileName">Имя файла например /dir/file </param>
        /// <param name="destStream">Стрим для записи файла</param>
        public void DownloadFile(string fileName, Stream destStream)
        {
            using (IFtpClient client = CreateClient())
            {
                EndDownloadFile(BeginDownloadFile(client, fileName, destStream, null, null));
            }
        }

        /// <summary>
        /// Загрузка файла на сервер
        /// </summary>
        /// <param name="fileName">Путь до файла на сервере, (например /dir/file)</param>
        /// <param name="data">Данные</param>
        public void Upload(string fileName, byte[] data)
        {
            // The whole array is written in one call, when the command invokes the action with the
            // upload stream.
            Action<Stream> writeStreamAction = s => s.Write(data, 0, data.Length);
            Upload(fileName, writeStreamAction);
        }

        /// <summary>
        /// Загрузка файла на сервер
        /// </summary>
        /// <param name="filePath">Путь до локального файла</param>
        public void Upload(string filePath)
        {
            // FileMode.Open requires the local file to exist; otherwise File.Open throws before
            // any connection is made.
            using (FileStream sourceStream = File.Open(filePath, FileMode.Open))
            {
                // Only the file name is used on the server, so "C:\tmp\a.txt" is uploaded as
                // "a.txt" under the base directory.
                Upload(Path.GetFileName(filePath), sourceStream);
            }
        }

        /// <summary>
        /// Загрузка файла на сервер
        /// </summary>
        /// <param name="fileName">Путь до файла на сервере, (например /dir/file)</param>
        /// <param name="sourceStream">Стрим находящегося во временном файле с информацией для сохранения</param>
        public void Upload(string fileName, Stream sourceStream)
        {
            // Copies from the source stream's current position, not from its start, in _bufferSize
            // chunks until Read returns 0. The copy runs only when the upload command invokes the
            // action.
            Action<Stream> writeStreamAction = s =>
                                                   {
                                                       var buffer = new byte[_bufferSize];
                                                       int count;
                                                       while ((count = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                                                       {
                                                           s.Write(buffer, 0, count);
                                                       }
                                                   };
            Upload(fileName, writeStreamAction);
        }

        public IAsyncResult BeginUpload(IFtpClient client, string fileName, Action<Stream> actionStream, AsyncCallback callback,
                                        object state)
        {
            var command = new UploadActionCommand();
            // The action receives the stream into which the remote file's content is written.
            command.Begin(client, CombineUri(fileName).AbsolutePath, actionStream,
                          _binary ? FtpDataType.Binary : FtpDataType.ASCII, callback, state);
            return command;
        }

        public void EndUpload(IAsyncResult asyncResult)
        {
            EndFtpCommand<UploadActionCommand, string>(asyncResult);
        }

        /// <summary>
        /// Загрузка файла
        /// </summary>
        /// <param name="fileName">Имя файла для сохранения на фтп сервере</param>
        /// <param name="actionStream">Экшен с которым работает стрим для загрузки файла</param>
        public void Upload(string fileName, Action<Stream> actionStream)
        {
            using (IFtpClient client = CreateClient())
            {
                EndUpload(BeginUpload(client, fileName, actionStream, null, null));
            }
        }

        /// <summary>
        /// Загрузка файла на сервер с возможностью дозагрузки при ошибки
        /// </summary>
        /// <param name="filePath">Путь до локального файла</param>
        public void UploadWithResume(string filePath)
        {
            // Uses the same naming as Upload(string): only the local file name is used on the
            // server.
            using (FileStream sourceStream = File.Open(filePath, FileMode.Open))
            {
                UploadWithResume(Path.GetFileName(filePath), sourceStream);
            }
        }

        public IAsyncResult BeginUploadWithResume(IFtpClient client, string fileName, Stream sourceStream, AsyncCallback callback,
                                                  object state)
        {
            var command = new UploadWithResumeCommand();
            // Unlike BeginUpload, this command gets the source stream itself rather than a writing
            // action.
            command.Begin(client, CombineUri(fileName).AbsolutePath, sourceStream,
                          _binary ? FtpDataType.Binary : FtpDataType.ASCII, callback, state);
            return command;
        }

        public void EndUploadWithResume(IAsyncResult asyncResult)
        {
            EndFtpCommand<UploadWithResumeCommand, string>(asyncResult);
        }

        /// <summary>
        /// Загрузка файла на сервер с возможностью дозагрузки при ошибки
        /// </summary>
        /// <param name="fileName">Путь до файла на сервере, (например /dir/file)</param>
        /// <param name="sourceStream">Стрим находящегося во временном файле с информацией для сохранения</param>
        public void UploadWithResume(string fileName, Stream sourceStream)
        {
            using (IFtpClient client = CreateClient())
            {
                EndUploadWithResume(BeginUploadWithResume(client, fileName, sourceStream, null, null));
            }
        }
        #endregion

        /// <summary>
        /// Builds a new library client from the current settings on every call; the caller owns it
        /// and must dispose it.
        /// </summary>
        public IFtpClient CreateClient()
        {
            var client = new global::Add.Utilities.NetFtpClient.FtpClient
                             {
                                 // Host and port come from the current Uri, and credentials from
                                 // the stored user and password. Passive selects AutoPassive,
                                 // otherwise AutoActive. Timeouts are cast to whole milliseconds,
                                 // so 15 seconds becomes 15000.
                                 Host = Uri.Host,
                                 Port = Uri.Port,
                                 SocketKeepAlive = KeepAlive,
                                 Credentials = new NetworkCredential(_userName, _password),
                                 DataConnectionType =
                                     Passive
                                         ? FtpDataConnectionType.AutoPassive
                                         : FtpDataConnectionType.AutoActive,
                                 ConnectTimeout = (int) ConnectTimeout.TotalMilliseconds,
                                 ReadTimeout = (int) ReadTimeout.TotalMilliseconds,
                                 DataConnectionConnectTimeout = (int) DataConnectionConnectTimeout.TotalMilliseconds,
                                 DataConnectionReadTimeout = (int) DataConnectionReadTimeout.TotalMilliseconds,
                             };
            return client;
        }
        
        /// <summary>
        /// Each of the three overloads matches one command base class by its number of type
        /// arguments. It casts the IAsyncResult back to the expected command, waits in End, and
        /// disposes the command in finally, so the command is released whether End returns or
        /// throws.
        /// </summary>
        private void EndFtpCommand<T>(IAsyncResult asyncResult) where T : BaseAsyncCommand
        {
            var result = asyncResult as T;
            if (result == null)
            {
                // Passing the result of a different Begin method, e.g. BeginFileExists to
                // EndDeleteFile, fails here before any waiting.
                throw new InvalidCastException(string.Format("The AsyncResult cannot be matched to the specified object '{0}'.", typeof(T).Name));
            }

            try
            {
                result.End();
            }
            finally
            {
                result.Dispose();
            }
        }

        private void EndFtpCommand<T, I>(IAsyncResult asyncResult) where T : BaseAsyncCommand<I>
        {
            var result = asyncResult as T;
            if (result == null)
            {
                throw new InvalidCastException(string.Format("The AsyncResult cannot be matched to the specified object '{0}'.", typeof(T).Name));
            }

            try
            {
                result.End();
            }
            finally
            {
                result.Dispose();
            }
        }

        /// <summary>
        /// This overload also returns the command's result, such as a listing, a size or an
        /// existence flag.
        /// </summary>
        private O EndFtpCommand<T, I, O>(IAsyncResult asyncResult) where T : BaseAsyncCommand<I, O>
        {
            var result = asyncResult as T;
            if (result == null)
            {
                throw new InvalidCastException(string.Format("The AsyncResult cannot be matched to the specified object '{0}'.", typeof(T).Name));
            }

            try
            {
                return result.End();
            }
            finally
            {
                result.Dispose();
            }
        }

        /// <summary>
        /// Resolves a remote path against the current base URI.
        /// </summary>
        private Uri CombineUri(string path)
        {
            return CombineUri(_baseUri, path);
        }

        private Uri CombineUri(Uri baseUri, string path)
        {
            // The joined string is parsed back into a Uri so that callers can take its
            // AbsolutePath.
            return new Uri(CombineUri(baseUri.ToString(), path));
        }

        private string CombineUri(string baseUri, string path)
        {
            // Leading separators are removed because Path.Combine returns the second argument
            // alone when it is rooted, which would discard the base URI. For example, "/dir/f"
            // becomes "dir/f".
            path = path.TrimStart(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            // Path.Combine joins with the platform separator. This branch covers platforms where
            // that separator is already '/'.
            if (Path.DirectorySeparatorChar == _uriSeparatorChar)
            {
                return Path.Combine(baseUri, path)
                    .Replace(Path.AltDirectorySeparatorChar, _uriSeparatorChar);
            }

            return Path.Combine(baseUri, path)
                .Replace(Path.DirectorySeparatorChar, _uriSeparatorChar);
        }
    }
}
