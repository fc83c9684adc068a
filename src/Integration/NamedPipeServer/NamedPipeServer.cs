/*
 * Serves sign requests over a named pipe, one client at a time, and hands each batch to the
 * callback given to the constructor. ListenAsync loops forever. Each pass creates a fresh
 * single-instance, message-mode pipe that only the current Windows user may access. It waits for a
 * client, reads one whole message and parses it as JSON. The callback's responses go back as JSON
 * in the same shape the request used: one object for one object, or an array for an array. A
 * message that is empty or fails to parse is logged, and the client is disconnected without a
 * reply. An exception from the callback or the pipe ends the loop.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using System.IO.Pipes;
using FenreNia.Sign.Data;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Text.Json;

namespace FenreNia.Integration.NamedPipeServer
{
    public class NamedPipeServer
    {
        public string PipeName;

        /// <summary>
        /// The callback is called once per message with every request parsed from it, and its
        /// responses are written back in order.
        /// </summary>
        public NamedPipeServer(string pipeName, Func<SignContentRequest[], Task<SignedContentResponse[]>> signRequestsFunc)
        {
            this.PipeName = pipeName;
            ProcessSignRequests = signRequestsFunc;
        }

        /// <summary>
        /// Records whether the request arrived as a bare object or an array, so the reply can use
        /// the same shape.
        /// </summary>
        private enum SignRequestMode
        {
            Undefined,
            Single,
            Extended
        }

        private static ILogger _logger = LogManager.GetLogger("NamedPipeServer");

        protected Func<SignContentRequest[], Task<SignedContentResponse[]>> ProcessSignRequests;

        public async Task ListenAsync()
        {
            PipeSecurity pipeSecurity = new PipeSecurity();
            // This is the only rule added, so accounts other than the one running the process
            // cannot open the pipe.
            pipeSecurity.SetAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().Name, PipeAccessRights.FullControl, AccessControlType.Allow));

            try
            {
                while (true)
                {
                    // maxNumberOfServerInstances of 1 means a second client must wait until this
                    // stream is disposed and the loop creates the next one. Message mode is what
                    // makes IsMessageComplete mark the end of one client write.
                    using (NamedPipeServerStream namedPipeServerStream = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 4096, 4096, pipeSecurity))
                    {
                        _logger.Trace("Waiting for connection to pipe...");
                        await namedPipeServerStream.WaitForConnectionAsync();
                        SignContentRequest[] reqs = null;
                        SignRequestMode mode = SignRequestMode.Undefined;

                        using (MemoryStream ms = new MemoryStream(16384))
                        {
                            byte[] readBuffer = new byte[16384];
                            // Only the first byte of the first chunk is kept. A zero-length first
                            // read stores 0, which later selects the single-object path.
                            byte? firstByte = null;
                            // A message longer than the 16384-byte buffer arrives in several
                            // reads. All of them are appended to ms until the pipe reports the
                            // message complete.
                            do
                            {
                                var len = await namedPipeServerStream.ReadAsync(readBuffer, 0, readBuffer.Length);
                                if (firstByte == null)
                                {
                                    firstByte = len > 0 ? readBuffer[0] : (byte)0;
                                }
                                _logger.Trace($"Read {len} from stream");
                                await ms.WriteAsync(readBuffer, 0, len);
                            }
                            while (!namedPipeServerStream.IsMessageComplete);

                            _logger.Trace($"Received message. Length: {ms.Length}.");

                            if (ms.Length > 0)
                            {
                                try
                                {
                                    // The writes left the position at the end, so without
                                    // rewinding, the deserializer would see no data.
                                    ms.Position = 0;
                                    // The array path is taken only when '[' is the very first
                                    // byte. For example, a message that starts with '{' is parsed
                                    // as one request.
                                    if (firstByte == '[')
                                    {
                                        reqs = await JsonSerializer.DeserializeAsync<SignContentRequest[]>(ms);
                                        mode = SignRequestMode.Extended;
                                    }
                                    else
                                    {
                                        var req = await JsonSerializer.DeserializeAsync<SignContentRequest>(ms);
                                        mode = SignRequestMode.Single;
                                        reqs = new SignContentRequest[] { req };
                                    }
                                }
                                catch (Exception e)
                                {
                                    // When parsing fails, reqs stays null, so the reply step below
                                    // is skipped.
                                    _logger.Error(e);
                                }
                            }
                            else
                            {
                                _logger.Info("Empty sign request!");
                            }
                        }

                        // When nothing was parsed, no bytes are written, and the client sees the
                        // pipe close when the using block disposes the stream.
                        if (reqs != null)
                        {
                            _logger.Info(
                                $"{mode} sign request:{Environment.NewLine}{string.Join(Environment.NewLine, reqs.Select((r, i) => $"{i}: {r.ToLogString(true)}"))}");

                            SignedContentResponse[] responses = await ProcessSignRequests(reqs);

                            _logger.Info(
                                $"{mode} sign result:{Environment.NewLine}{string.Join(Environment.NewLine, responses.Select((r, i) => $"{i}: {r.ToLogString(true)}"))}");

                            // Single mode replies with only responses[0], mirroring the request
                            // shape. This requires the handler to return at least one response.
                            byte[] bytes = mode == SignRequestMode.Single ? JsonSerializer.SerializeToUtf8Bytes<SignedContentResponse>(responses[0]) : JsonSerializer.SerializeToUtf8Bytes<SignedContentResponse[]>(responses);
                            await namedPipeServerStream.WriteAsync(bytes, 0, bytes.Length);
                            // This blocks until the client has read the whole reply, so disposing
                            // the stream at the end of the using block does not cut it off.
                            namedPipeServerStream.WaitForPipeDrain();
                        }

                        reqs = null;
                    }
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

    }
}
