namespace Add.Utilities.Ftp
{
    using System;
    using System.Diagnostics;
    using System.Text;
#pragma warning disable 1591

    /// <summary>
    /// Выполнение командной строки (программа и её аргументы) с ожиданием завершения
    /// </summary>
    public static class CommandExecuter
    {
        /// <summary>
        /// Результат выполнения команды
        /// </summary>
        public class Result
        {
            public int ExitCode { get; internal set; }

            /// <summary>
            /// Вывод команды (stdout и stderr), если его читали
            /// </summary>
            public string OutText { get; internal set; }
        }

        /// <summary>
        /// Выполнить команду
        /// </summary>
        /// <param name="command">Командная строка: программа (в кавычках, если в пути есть пробелы) и аргументы</param>
        /// <param name="timeout">Время ожидания завершения; по его истечении процесс завершается и бросается TimeoutException</param>
        /// <param name="readOutput">Читать вывод команды в OutText</param>
        public static Result Execute(string command, TimeSpan timeout, bool readOutput)
        {
            var text = command.Trim();
            var end = text.StartsWith("\"") ? text.IndexOf('"', 1) + 1 : text.IndexOf(' ');
            if (end <= 0)
                end = text.Length;

            var startInfo = new ProcessStartInfo(text.Substring(0, end).Trim('"'), text.Substring(end).Trim())
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = readOutput,
                RedirectStandardError = readOutput
            };

            var outText = new StringBuilder();
            using (var process = new Process { StartInfo = startInfo })
            {
                DataReceivedEventHandler append = (sender, e) =>
                {
                    if (e.Data != null)
                        lock (outText)
                            outText.AppendLine(e.Data);
                };
                process.OutputDataReceived += append;
                process.ErrorDataReceived += append;

                process.Start();
                if (readOutput)
                {
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                }

                if (!process.WaitForExit((int)Math.Min(timeout.TotalMilliseconds, int.MaxValue)))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // завершился сам
                    }
                    throw new TimeoutException(string.Format("The command did not end within {0}.", timeout));
                }
                process.WaitForExit(); // конец перенаправленного вывода

                lock (outText)
                    return new Result { ExitCode = process.ExitCode, OutText = outText.ToString() };
            }
        }
    }
}
