/*
 * Runs a Windows named-pipe server that takes JSON sign requests, passes each to a function
 * supplied by the caller, and writes that function's result back as JSON on the same connection.
 * ListenAsync loops until an exception: it creates a pipe, waits for a client, reads one whole
 * message, deserializes it, calls the delegate, replies, then disposes the stream before accepting
 * the next client. The two data classes give the request and response shapes.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;
using NLog;

namespace Integration.NamedPipeServer
{
    public class NamedPipeServer
    {
        private static ILogger _logger = LogManager.GetLogger("NamedPipeServer");

        public string PipeName;
        /// <summary>
        /// Invoked synchronously; the listener handles one request at a time.
        /// </summary>
        private Func<SignContentRequest, SignedContentResponse> ProcessMessage;

        public NamedPipeServer(string pipeName, Func<SignContentRequest, SignedContentResponse> processMessage)
        {
            PipeName = pipeName;
            ProcessMessage = processMessage;
        }

        public async Task ListenAsync()
        {
            // Built once and reused for every pipe instance; its single rule grants full control
            // to the account running the process.
            PipeSecurity pipeSecurity = new PipeSecurity();
            pipeSecurity.SetAccessRule(new PipeAccessRule(
                WindowsIdentity.GetCurrent().Name, PipeAccessRights.FullControl, AccessControlType.Allow)
                );
            // Any exception, cancellation included, ends the loop and returns; all but a
            // cancellation are logged.
            try
            {
                while (true)
                {
                    // With one allowed instance, only one client is served at a time. Message mode
                    // lets IsMessageComplete mark where a request ends. Disposing at the end of
                    // each iteration closes the connection after at most one reply.
                    using (var _serverStream = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 4 * 1024, 4 * 1024, pipeSecurity))
                    {
                        _logger.Trace("Waiting for connection to pipe...");

                        await _serverStream.WaitForConnectionAsync();

                        SignContentRequest sr = null;

                        byte[] buffer = new byte[16 * 1024];
                        using (var ms = new MemoryStream(16 * 1024))
                        {
                            // Reads in 16 KB chunks until the message ends, so a 40 KB request
                            // takes three reads (16, 16 and 8 KB) into the MemoryStream.
                            do
                            {
                                var readBytes = await _serverStream.ReadAsync(buffer, 0, buffer.Length);
                                _logger.Trace($"Read {readBytes} from stream");
                                await ms.WriteAsync(buffer, 0, readBytes);
                            }
                            while (!_serverStream.IsMessageComplete);

                            _logger.Trace($"Received message. Length: {ms.Length}.");

                            // For a zero-length message, sr stays null, no reply is written and
                            // the connection is simply closed.
                            if (ms.Length > 0)
                            {
                                // Writing left the position at the end, so it must be rewound for
                                // the deserializer to see the JSON.
                                ms.Position = 0;
                                sr = await JsonSerializer.DeserializeAsync<SignContentRequest>(ms);

                                _logger.Info($"Sign request: {sr?.Description} Content length: {sr?.ContentToSign?.Length}");
                            }
                            else
                            {
                                _logger.Info("Empty sign request!");
                            }
                        }

                        if (sr != null)
                        {
                            var ssr = ProcessMessage(sr);
                            if (ssr != null)
                            {
                                _logger.Info($"Sign result: {ssr.IsSuccess} {ssr.StatusMessage} Content length: {ssr.SignedData?.Length}");
                                var bytes = JsonSerializer.SerializeToUtf8Bytes(ssr);

                                await _serverStream.WriteAsync(bytes, 0, bytes.Length);
                                // Waits until the client has read the reply, so disposing the
                                // stream does not cut it off.
                                _serverStream.WaitForPipeDrain();
                            }
                        }
                        sr = null;
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
    }

    /// <summary>
    /// Only Description and the length of ContentToSign are logged; Password is not.
    /// </summary>
    public class SignContentRequest
    {
        public string Description { get; set; }
        public string Password { get; set; }
        public byte[] ContentToSign { get; set; }
    }

    /// <summary>
    /// Serialized with default options, so the JSON property names match these property names
    /// exactly.
    /// </summary>
    public class SignedContentResponse
    {
        public bool IsSuccess { get; set; }
        public string StatusMessage { get; set; }
        public byte[] SignedData { get; set; }
    }
}
