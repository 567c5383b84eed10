/*
 * Runs file transfers by building a curl command line and handing it to CommandExecuter instead of
 * speaking FTP directly. The constructors fill in download and upload templates once, and each
 * transfer fills in the file paths with a second string.Format pass. The command runs with the
 * current Timeout, and curl's exit code is mapped to an FtpStatusCode. Known failures from the run
 * are wrapped in FtpClientException together with the source path. The out overloads also return a
 * text record of the command, its exit code and its output.
 */
namespace Add.Utilities.Ftp
{
    using System;
    using System.IO;
    using System.Net;
#pragma warning disable 1591

    public class CUrlFtpClient
    {
        /// <summary>
        /// Format template whose single placeholder {0} is the local file path. An empty value
        /// makes both Upload overloads throw InvalidOperationException.
        /// </summary>
        private readonly string _uploadCommand;
        /// <summary>
        /// Format template taking {0} as the remote path and {1} as the local destination. An empty
        /// value disables both Download overloads.
        /// </summary>
        private readonly string _downloadCommand;

        public CUrlFtpClient(string address)
            : this(address, null, null)
        {
        }

        public CUrlFtpClient(string address, string user, string password)
            : this(string.IsNullOrEmpty(user)
                       ? string.Format("curl -o \"{{1}}\" \"ftp://{0}/{{0}}\"", address)
                       : string.Format("curl -o \"{{1}}\" \"ftp://{1}:{2}@{0}/{{0}}\"", address, user, EscapeFormat(password)),
                   string.IsNullOrEmpty(user)
                       ? string.Format("curl -T \"{{0}}\" ftp://{0}/", address)
                       : string.Format("curl -T \"{{0}}\" ftp://{1}:{2}@{0}/", address, user, EscapeFormat(password)))
        {
        }

        /// <summary>
        /// Only rejects the case where both templates are missing. One of them may be empty, and
        /// then only the matching operation fails, at call time.
        /// </summary>
        public CUrlFtpClient(string downloadCommand, string uploadCommand)
        {
            if (string.IsNullOrEmpty(uploadCommand) && string.IsNullOrEmpty(downloadCommand))
            {
                throw new ArgumentException(
                    "Null or empty value of arguments 'downloadCommand' and 'uploadCommand' is not supported.");
            }

            _downloadCommand = downloadCommand;
            _uploadCommand = uploadCommand;

            Timeout = TimeSpan.FromMinutes(1);
        }
        /// <summary>
        /// Read on every Upload or Download call, so changing it affects later transfers only. It
        /// starts at one minute.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// The argument checks and the empty-template check sit outside the try, so they surface as
        /// plain ArgumentException or InvalidOperationException rather than FtpClientException.
        /// Only one argument is supplied to Format, so an upload template that uses {1} fails with
        /// a FormatException that is not wrapped.
        /// </summary>
        public FtpStatusCode Upload(string sourceFilePath)
        {
            if (string.IsNullOrEmpty(sourceFilePath))
            {
                throw new ArgumentException("Parameter is null or empty.", "sourceFilePath");
            }

            if (string.IsNullOrEmpty(_uploadCommand))
            {
                throw new InvalidOperationException("Property '_uploadCommand' is null or empty.");
            }

            try
            {
                // Exceptions from Execute of the four caught kinds are rethrown as
                // FtpClientException, with the original as the inner exception and the source path
                // in the message. A non-zero curl exit is not an exception; it comes back as a
                // mapped status code.
                return Execute(string.Format(_uploadCommand, sourceFilePath), Timeout);
            }
            catch (System.TimeoutException ex)
            {
                throw new FtpClientException(ex,
                                             "Upload file:'{0}' Timeout Exception.",
                                             sourceFilePath);
            }
            catch (InvalidOperationException ex)
            {
                throw new FtpClientException(ex,
                                             "Upload file:'{0}' Invalid Operation Exception.",
                                             sourceFilePath);
            }
            catch (IOException ex)
            {
                throw new FtpClientException(ex,
                                             "Upload file:'{0}' IOException.",
                                             sourceFilePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FtpClientException(ex,
                                             "Upload file:'{0}' Unauthorized AccessException.",
                                             sourceFilePath);
            }
        }

        /// <summary>
        /// Behaves like Upload(string) but also returns the command text, exit code and output
        /// through outText.
        /// </summary>
        public FtpStatusCode Upload(string sourceFilePath, out string outText)
        {
            if (string.IsNullOrEmpty(sourceFilePath))
            {
                throw new ArgumentException("Parameter is null or empty.", "sourceFilePath");
            }

            if (string.IsNullOrEmpty(_uploadCommand))
            {
                throw new InvalidOperationException("Property '_uploadCommand' is null or empty.");
            }

            try
            {
                return Execute(string.Format(_uploadCommand, sourceFilePath), Timeout, out outText);
            }
            catch (System.TimeoutException ex)
            {
                throw new FtpClientException(ex,
                                             "Upload file:'{0}' Timeout Exception.",
                                             sourceFilePath);
            }
            catch (InvalidOperationException ex)
            {
                throw new FtpClientException(ex,
                                             "Upload file:'{0}' Invalid Operation Exception.",
                                             sourceFilePath);
            }
            catch (IOException ex)
            {
                throw new FtpClientException(ex,
                                             "Upload file:'{0}' IOException.",
                                             sourceFilePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FtpClientException(ex,
                                             "Upload file:'{0}' Unauthorized AccessException.",
                                             sourceFilePath);
            }
        }
        /// <summary>
        /// Both paths are required, even if a custom template ignores one of them. sourceFilePath
        /// becomes {0}, the remote path, and destinationFilePath becomes {1}, the local file.
        /// </summary>
        public FtpStatusCode Download(string sourceFilePath, string destinationFilePath)
        {
            if (string.IsNullOrEmpty(sourceFilePath))
            {
                throw new ArgumentException("Parameter is null or empty.", "sourceFilePath");
            }

            if (string.IsNullOrEmpty(destinationFilePath))
            {
                throw new ArgumentException("Parameter is null or empty.", "destinationFilePath");
            }

            if (string.IsNullOrEmpty(_downloadCommand))
            {
                throw new InvalidOperationException("Property '_downloadCommand' is null or empty.");
            }

            try
            {
                return Execute(string.Format(_downloadCommand, sourceFilePath, destinationFilePath), Timeout);
            }
            catch (System.TimeoutException ex)
            {
                throw new FtpClientException(ex,
                                             "Download file:'{0}' Timeout Exception.",
                                             sourceFilePath);
            }
            catch (InvalidOperationException ex)
            {
                throw new FtpClientException(ex,
                                             "Download file:'{0}' Invalid Operation Exception.",
                                             sourceFilePath);
            }
            catch (IOException ex)
            {
                throw new FtpClientException(ex,
                                             "Download file:'{0}' IOException.",
                                             sourceFilePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FtpClientException(ex,
                                             "Download file:'{0}' Unauthorized AccessException.",
                                             sourceFilePath);
            }
        }

        /// <summary>
        /// Same checks and exception wrapping as Download(string, string), plus the outText record
        /// built by the three-argument Execute.
        /// </summary>
        public FtpStatusCode Download(string sourceFilePath, string destinationFilePath, out string outText)
        {
            if (string.IsNullOrEmpty(sourceFilePath))
            {
                throw new ArgumentException("Parameter is null or empty.", "sourceFilePath");
            }

            if (string.IsNullOrEmpty(destinationFilePath))
            {
                throw new ArgumentException("Parameter is null or empty.", "destinationFilePath");
            }

            if (string.IsNullOrEmpty(_downloadCommand))
            {
                throw new InvalidOperationException("Property '_downloadCommand' is null or empty.");
            }

            try
            {
                return Execute(string.Format(_downloadCommand, sourceFilePath, destinationFilePath), Timeout,
                               out outText);
            }

            catch (System.TimeoutException ex)
            {
                throw new FtpClientException(ex,
                                             "Download file:'{0}' Timeout Exception.",
                                             sourceFilePath);
            }
            catch (InvalidOperationException ex)
            {
                throw new FtpClientException(ex,
                                             "Download file:'{0}' Invalid Operation Exception.",
                                             sourceFilePath);
            }
            catch (IOException ex)
            {
                throw new FtpClientException(ex,
                                             "Download file:'{0}' IO Exception.",
                                             sourceFilePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FtpClientException(ex,
                                             "Download file:'{0}' Unauthorized AccessException.",
                                             sourceFilePath);
            }
        }

        /// <summary>
        /// Doubles each brace so the value passes through one string.Format unchanged: "a{b}"
        /// becomes "a{{b}}" and later prints as "a{b}". Null stays null, which Format inserts as an
        /// empty string.
        /// </summary>
        private static string EscapeFormat(string value)
        {
            return value == null ? null : value.Replace("{", "{{").Replace("}", "}}");
        }

        /// <summary>
        /// Passes false as the last argument to CommandExecuter and uses only the exit code from
        /// the result.
        /// </summary>
        private static FtpStatusCode Execute(string command, TimeSpan timeout)
        {
            var output = CommandExecuter.Execute(command, timeout, false);
            return ExitCodeToFtpCode(output.ExitCode);
        }

        /// <summary>
        /// Passes true instead and reads OutText from the result.
        /// </summary>
        private static FtpStatusCode Execute(string command, TimeSpan timeout, out string outText)
        {
            var output = CommandExecuter.Execute(command, timeout, true);
            outText = string.Format("{1}\tEXITCODE: {2}{0}{3}", 
                Environment.NewLine, 
                command,
                output.ExitCode,
                output.OutText);
            return ExitCodeToFtpCode(output.ExitCode);
        }

        /// <summary>
        /// https://wiki.teltonika.lt/view/Common_cURL_exit_codes
        /// </summary>
        /// <param name="exitCode"></param>
        /// <returns>Код ftp</returns>
        private static FtpStatusCode ExitCodeToFtpCode(int exitCode)
        {
            // Only exit code 0 counts as success. A listed connection, host or permission failure
            // maps to ServiceNotAvailable. Any unlisted code, for example 28, maps to Undefined,
            // so callers can test against CommandOK to detect success.
            switch (exitCode)
            {
                case 0:     // All fine. Proceed as usual.
                    return FtpStatusCode.CommandOK;

                case 3:     // URL malformate.The syntax was not correct.
                case 5:     // Couldn't resolve proxy. The given proxy host could not be resolved.
                case 6:     // Couldn't resolve host. The given remote host was not resolved.
                case 7:     // Failed to connect to host.
                case 9:     // Remote access denied. The server denied you access to the requested file.
                case 25:    // FTP couldn't STOR file. The server denied you to upload the file.
                    return FtpStatusCode.ServiceNotAvailable;

                // Has no body of its own and falls through to the next label, so codes 67 and 94
                // both return NotLoggedIn.
                case 67:    // Access denied. This is FTP's corresponding error to 530. The server denied you access to the file you requested.

                case 94:    // An authentication function returned an error.
                    return FtpStatusCode.NotLoggedIn;

                default:
                    return FtpStatusCode.Undefined;
            }
        }
    }
}
