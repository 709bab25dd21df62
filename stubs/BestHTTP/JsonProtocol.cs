// Stand-in for BestHTTP.SignalRCore.JsonProtocol: the SignalR JSON hub protocol (text messages
// ended by the 0x1E record separator), written and read through the caller's IEncoder, given to
// the served SignalR client as its hub protocol.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using BestHTTP.PlatformSupport.Memory;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Protocol;
using Newtonsoft.Json.Linq;

namespace BestHTTP.SignalRCore
{
    /// <summary>
    /// SignalR's "json" protocol, version 1. Messages are encoded by the encoder as a JSON
    /// object plus separator; arguments are turned into the handlers' types by the encoder's
    /// ConvertTo.
    /// </summary>
    public sealed class JsonProtocol : IHubProtocol
    {
        private const byte RecordSeparator = 0x1e;

        private readonly IEncoder encoder;

        public JsonProtocol(IEncoder encoder)
        {
            this.encoder = encoder;
        }

        public string Name => "json";

        public int Version => 1;

        public TransferFormat TransferFormat => TransferFormat.Text;

        public bool IsVersionSupported(int version)
        {
            return version == Version;
        }

        public bool TryParseMessage(ref ReadOnlySequence<byte> input, IInvocationBinder binder, out HubMessage message)
        {
            message = null;
            SequencePosition? end = input.PositionOf(RecordSeparator);
            if (end == null)
            {
                return false;
            }

            ReadOnlySequence<byte> payload = input.Slice(0, end.Value);
            input = input.Slice(input.GetPosition(1, end.Value));

            int length = (int)payload.Length;
            byte[] buffer = BufferPool.Get(length, true);
            try
            {
                payload.CopyTo(buffer);
                JObject json = encoder.DecodeAs<JObject>(new BufferSegment(buffer, 0, length));
                message = ToMessage(json, binder);
                return true;
            }
            finally
            {
                BufferPool.Release(buffer);
            }
        }

        public void WriteMessage(HubMessage message, IBufferWriter<byte> output)
        {
            BufferSegment segment = encoder.Encode(ToJson(message));
            try
            {
                output.Write(new ReadOnlySpan<byte>(segment.Data, segment.Offset, segment.Count));
            }
            finally
            {
                BufferPool.Release(segment.Data);
            }
        }

        public ReadOnlyMemory<byte> GetMessageBytes(HubMessage message)
        {
            var writer = new ArrayBufferWriter<byte>();
            WriteMessage(message, writer);
            return writer.WrittenMemory;
        }

        private HubMessage ToMessage(JObject json, IInvocationBinder binder)
        {
            // Incoming "headers" and an invocation's "streamIds" are never read here, so parsed
            // messages never carry them; ASP.NET Core's JsonHubProtocol reads both onto the
            // message.
            int type = json.Value<int>("type");
            string invocationId = json.Value<string>("invocationId");
            // A stream invocation (type 4) or cancel invocation (type 5) falls to the default case
            // and throws InvalidDataException in this stub; JsonHubProtocol parses both.
            switch (type)
            {
                case 1:
                {
                    string target = json.Value<string>("target");
                    try
                    {
                        IReadOnlyList<Type> types = binder.GetParameterTypes(target);
                        JArray arguments = json["arguments"] as JArray ?? new JArray();
                        if (arguments.Count != types.Count)
                        {
                            throw new InvalidDataException($"Invocation of '{target}' has {arguments.Count} arguments, {types.Count} expected.");
                        }

                        object[] values = arguments.Select((token, i) => Convert(types[i], token)).ToArray();
                        return new InvocationMessage(invocationId, target, values);
                    }
                    catch (Exception e)
                    {
                        return new InvocationBindingFailureMessage(invocationId, target, ExceptionDispatchInfo.Capture(e));
                    }
                }
                case 2:
                    try
                    {
                        return new StreamItemMessage(invocationId, Convert(binder.GetStreamItemType(invocationId), json["item"]));
                    }
                    catch (Exception e)
                    {
                        return new StreamBindingFailureMessage(invocationId, ExceptionDispatchInfo.Capture(e));
                    }
                case 3:
                {
                    string error = json.Value<string>("error");
                    if (error != null)
                    {
                        return CompletionMessage.WithError(invocationId, error);
                    }

                    if (json.TryGetValue("result", out JToken result))
                    {
                        return CompletionMessage.WithResult(invocationId, Convert(binder.GetReturnType(invocationId), result));
                    }

                    return CompletionMessage.Empty(invocationId);
                }
                case 6:
                    return PingMessage.Instance;
                case 7:
                    return new CloseMessage(json.Value<string>("error"), json.Value<bool?>("allowReconnect") ?? false);
                default:
                    throw new InvalidDataException($"Unknown hub message type {type}.");
            }
        }

        private object Convert(Type type, JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }

            return encoder.ConvertTo(type, token);
        }

        private static Dictionary<string, object> ToJson(HubMessage message)
        {
            // No "headers" object is ever written here, while JsonHubProtocol writes one when the
            // message has headers.
            var json = new Dictionary<string, object>();
            switch (message)
            {
                case InvocationMessage invocation:
                    json["type"] = 1;
                    AddInvocation(json, invocation);
                    break;
                case StreamInvocationMessage streamInvocation:
                    json["type"] = 4;
                    AddInvocation(json, streamInvocation);
                    break;
                case StreamItemMessage item:
                    json["type"] = 2;
                    json["invocationId"] = item.InvocationId;
                    json["item"] = item.Item;
                    break;
                case CompletionMessage completion:
                    json["type"] = 3;
                    json["invocationId"] = completion.InvocationId;
                    if (completion.Error != null)
                    {
                        json["error"] = completion.Error;
                    }
                    else if (completion.HasResult)
                    {
                        json["result"] = completion.Result;
                    }

                    break;
                case CancelInvocationMessage cancel:
                    json["type"] = 5;
                    json["invocationId"] = cancel.InvocationId;
                    break;
                case PingMessage _:
                    json["type"] = 6;
                    break;
                case CloseMessage close:
                    json["type"] = 7;
                    if (close.Error != null)
                    {
                        json["error"] = close.Error;
                    }

                    json["allowReconnect"] = close.AllowReconnect;
                    break;
                default:
                    throw new InvalidOperationException($"Unsupported hub message {message.GetType().Name}.");
            }

            return json;
        }

        private static void AddInvocation(Dictionary<string, object> json, HubMethodInvocationMessage invocation)
        {
            if (invocation.InvocationId != null)
            {
                json["invocationId"] = invocation.InvocationId;
            }

            json["target"] = invocation.Target;
            json["arguments"] = invocation.Arguments;
            if (invocation.StreamIds != null && invocation.StreamIds.Length > 0)
            {
                json["streamIds"] = invocation.StreamIds;
            }
        }
    }
}
