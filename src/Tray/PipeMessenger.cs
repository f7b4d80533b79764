/*
 * Passes arguments from another process to the running application over a local named pipe. Wait
 * starts an endless background loop that serves one client per pipe instance. It reads everything
 * the client writes until the client closes, and turns the text into UI actions on the WPF
 * dispatcher. Either Send overload is the client side, writing one line per argument. Empty text
 * brings the main window back, and each line naming an existing file becomes a new note with that
 * file's text. The localized quick-note menu text creates an empty note.
 */
using AlvoLio.Debug;
using AlvoLio.Export;
using AlvoLio.Localization;
using AlvoLio.Windows;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace AlvoLio.Tray
{
    public class PipeMessenger
    {
        /// <summary>
        /// Server and clients must use the same name; clients connect to it on the local machine,
        /// given as ".".
        /// </summary>
        private static readonly string pipeName = "PipeMessenger";
        #region Method Region
        public static void Wait()
        {
            // Runs on a thread-pool thread and never returns; calling Wait again starts a second,
            // independent loop. Each pass disposes its pipe instance before creating the next.
            Task.Run(() =>
            {
                while (true)
                {
                    using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(
                            pipeName,
                            PipeDirection.InOut,
                            NamedPipeServerStream.MaxAllowedServerInstances,
                            PipeTransmissionMode.Message,
                            PipeOptions.Asynchronous
                        )
                    )
                    {
                        // Blocks this background thread until a client connects; the UI thread is
                        // not involved while waiting.
                        pipeServer.WaitForConnection();
                        using (StreamReader reader = new StreamReader(pipeServer))
                        {
                            try
                            {
                                // ReadToEnd returns only after the client closes its end, which
                                // both Send overloads do when their writer is disposed.
                                string text = reader.ReadToEnd();
                                if (string.IsNullOrWhiteSpace(text))
                                {
                                    // if no argument
                                    _ = Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        // Looks only for the three main window types, inside the
                                        // dispatcher callback because this loop runs off the UI
                                        // thread. A window that is open but not minimized is left
                                        // as it is. Only when none exists does OpenMainWindow
                                        // create one.
                                        Window window = Application.Current.Windows.Cast<Window>().FirstOrDefault(target => target is MainMenuWindow || target is MainListWindow || target is MainGridWindow);

                                        if (window is MainListWindow mainListWindow)
                                        {
                                            if (WindowState.Minimized.Equals(mainListWindow.WindowState))
                                            {
                                                mainListWindow.WindowState = WindowState.Normal;
                                                mainListWindow.Activate();
                                            }
                                        }
                                        else if (window is MainGridWindow mainGridWindow)
                                        {
                                            if (WindowState.Minimized.Equals(mainGridWindow.WindowState))
                                            {
                                                mainGridWindow.WindowState = WindowState.Normal;
                                                mainGridWindow.Activate();
                                            }
                                        }
                                        else if (window is MainMenuWindow mainMenuWindow)
                                        {
                                            if (WindowState.Minimized.Equals(mainMenuWindow.WindowState))
                                            {
                                                mainMenuWindow.WindowState = WindowState.Normal;
                                                mainMenuWindow.Activate();
                                            }
                                        }
                                        else
                                        {
                                            TrayHelper.GetInstance().OpenMainWindow();
                                        }
                                    }));
                                }
                                else
                                {
                                    // Send writes with WriteLine, so the text ends in a line
                                    // break. The split therefore yields a trailing empty string,
                                    // which matches no file and no command and is skipped.
                                    string[] paths = Regex.Split(text, Environment.NewLine, RegexOptions.IgnoreCase);
                                    foreach (string path in paths)
                                    {
                                        if (File.Exists(path))
                                        {
                                            // The file is read here on the background thread; only
                                            // note creation is queued to the UI thread.
                                            string content = TextGenerator.GetWithCharsetDetector(path);
                                            _ = Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                                TrayHelper.GetInstance().CreateNoteWithText(content);
                                            }));
                                        }
                                        else if (path.Equals(Languages.CreateQuickNote, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Matches the localized menu caption, ignoring case,
                                            // so the sender has to pass that same text.
                                            _ = Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                                TrayHelper.GetInstance().CreateNoteWithText(string.Empty);
                                            }));
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logs.Print(ex);
                            }
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Each argument becomes one line, matching the server's split on Environment.NewLine,
        /// which is the writer's default line ending.
        /// </summary>
        public static void Send(string[] arguments)
        {
            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                // Connect without a timeout blocks until a server instance is listening, so with
                // no running server the caller waits indefinitely.
                pipeClient.Connect();
                if (pipeClient.IsConnected)
                {
                    using (StreamWriter writer = new StreamWriter(pipeClient)
                    {
                        AutoFlush = true
                    })
                    {
                        try
                        {
                            foreach (string argument in arguments)
                            {
                                writer.WriteLine(argument);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logs.Print(ex);
                        }
                    }
                }
                pipeClient.Dispose();
            }
        }
        /// <summary>
        /// Sends text as a single line. A blank or empty string reaches the server as whitespace
        /// only, so it restores or opens the main window.
        /// </summary>
        public static void Send(string text)
        {
            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                pipeClient.Connect();
                if (pipeClient.IsConnected)
                {
                    using (StreamWriter writer = new StreamWriter(pipeClient)
                    {
                        AutoFlush = true
                    })
                    {
                        try
                        {
                            writer.WriteLine(text);
                        }
                        catch (Exception ex)
                        {
                            Logs.Print(ex);
                        }
                    }
                }
                pipeClient.Dispose();
            }
        }
        #endregion Method Region
    }
}
