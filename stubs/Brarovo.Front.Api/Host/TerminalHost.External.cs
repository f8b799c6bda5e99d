// Part of the host stand-in (Brarovo.Front.Api): external operations, served in-process on this terminal and through a transport between terminals.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.Serialization;
using System.Text;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.Host
{
    /// <summary>
    /// Carries a call to another terminal: Send delivers the call envelope to the terminal's host
    /// (its ServeExternalCall) and returns the answer envelope, or throws when the terminal
    /// cannot be reached.
    /// </summary>
    public interface IExternalOperationTransport
    {
        byte[] Send(ITerminal terminal, byte[] call);
    }

    /// <summary>Delivers calls to the hosts added to it, in this process; any other terminal does not answer.</summary>
    public sealed class InProcessTransport : IExternalOperationTransport
    {
        private readonly ConcurrentDictionary<Guid, TerminalHost> hosts = new ConcurrentDictionary<Guid, TerminalHost>();

        public void Add(TerminalHost host) => hosts[host.Terminal.Id] = host;

        public void Remove(TerminalHost host) => hosts.TryRemove(host.Terminal.Id, out _);

        public byte[] Send(ITerminal terminal, byte[] call) =>
            hosts.TryGetValue(terminal.Id, out var host) ? host.ServeExternalCall(call) : throw new IOException($"Terminal {terminal.Name} does not answer.");
    }

    public sealed partial class TerminalHost
    {
        private readonly Dictionary<(string Service, string Operation), Func<(byte[], string, int, Guid), byte[]>> externalOperations =
            new Dictionary<(string, string), Func<(byte[], string, int, Guid), byte[]>>();

        private readonly ConcurrentDictionary<(string Service, string Operation), (Type Request, Type Response, IReadOnlyCollection<Type> KnownTypes)> externalOperationTypes =
            new ConcurrentDictionary<(string, string), (Type, Type, IReadOnlyCollection<Type>)>();

        /// <summary>How calls reach other terminals; without one, no other terminal answers.</summary>
        public IExternalOperationTransport Transport { get; set; }

        /// <summary>The operations registered on this terminal, as "service/operation".</summary>
        public IReadOnlyList<string> ExternalOperations
        {
            get { lock (externalOperations) return externalOperations.Keys.Select(k => k.Service + "/" + k.Operation).ToList(); }
        }

        /// <summary>Requests and responses travel serialized by DataContractSerializer with the known types.</summary>
        public IDisposable RegisterExternalOperation<TRequest, TResponse>(string serviceName, string operationName,
            Func<(TRequest request, string pluginIdentifier, int moduleId, Guid terminalId), TResponse> callback, IReadOnlyCollection<Type> knownTypes = null)
        {
            externalOperationTypes[(serviceName, operationName)] = (typeof(TRequest), typeof(TResponse), knownTypes);
            return RegisterExternalOperation(serviceName, operationName, x => Serialize(callback((Deserialize<TRequest>(x.request, knownTypes), x.pluginIdentifier, x.moduleId, x.terminalId)), knownTypes));
        }

        /// <summary>
        /// Calls an operation registered on this terminal as another program of the host would:
        /// a typed one with the request made for its request type, a raw one with the request as
        /// UTF-8 text; the answer comes back as an object of the response type, or as text.
        /// </summary>
        public object CallRegisteredOperation(string serviceName, string operationName, Func<Type, object> makeRequest)
        {
            if (!externalOperationTypes.TryGetValue((serviceName, operationName), out var types))
                return Encoding.UTF8.GetString(CallExternalOperation(PluginModuleId, serviceName, operationName, Encoding.UTF8.GetBytes((string)makeRequest(typeof(string)))));
            var request = Serialize(types.Request, makeRequest(types.Request), types.KnownTypes);
            return Deserialize(types.Response, CallExternalOperation(PluginModuleId, serviceName, operationName, request), types.KnownTypes);
        }

        public IDisposable RegisterExternalOperation(string serviceName, string operationName, Func<(byte[] request, string pluginIdentifier, int moduleId, Guid terminalId), byte[]> callback)
        {
            var key = (serviceName, operationName);
            Func<(byte[], string, int, Guid), byte[]> operation = x => callback(x);
            lock (externalOperations)
                externalOperations[key] = operation;
            return Disposable.Create(() =>
            {
                lock (externalOperations)
                    if (externalOperations.TryGetValue(key, out var registered) && registered == operation)
                        externalOperations.Remove(key);
            });
        }

        public TResponse CallExternalOperation<TRequest, TResponse>(int pluginModuleId, string serviceName, string operationName, TRequest request,
            ITerminal terminal = null, IReadOnlyCollection<Type> knownTypes = null) =>
            Deserialize<TResponse>(CallExternalOperation(pluginModuleId, serviceName, operationName, Serialize(request, knownTypes), terminal), knownTypes);

        /// <summary>
        /// Runs the operation registered on the terminal (this one when null). The callee gets the
        /// calling plug-in's name and module and this terminal's id. An unreachable terminal gives
        /// ExecutorNotPresent, an unknown operation OperationNotRegistered, a failed one
        /// OperationFailed; a serialization failure on the callee's side is a SerializationException.
        /// </summary>
        public byte[] CallExternalOperation(int pluginModuleId, string serviceName, string operationName, byte[] request, ITerminal terminal = null)
        {
            var call = new ExternalCall { Plugin = PluginIdentifier, ModuleId = PluginModuleId, TerminalId = Terminal.Id, Service = serviceName, Operation = operationName, Request = request };
            ExternalAnswer answer;
            if (terminal == null || terminal.Id == Terminal.Id)
            {
                answer = Serve(call);
            }
            else
            {
                try
                {
                    answer = Deserialize<ExternalAnswer>((Transport ?? throw new IOException("The terminal has no transport.")).Send(terminal, Serialize(call)));
                }
                catch (Exception ex)
                {
                    throw new ExternalOperationCallingException($"Terminal {terminal.Name} does not answer: {ex.Message}", ExternalOperationCallingExceptionReason.ExecutorNotPresent, ex);
                }
            }

            if (answer.IsSerializationError)
                throw new SerializationException(answer.Message);
            if (answer.Reason != null)
                throw new ExternalOperationCallingException(answer.Message, answer.Reason.Value);
            return answer.Response;
        }

        /// <summary>The receiving end of a transport: runs a call envelope another terminal sent and returns the answer envelope.</summary>
        public byte[] ServeExternalCall(byte[] call) => Serialize(Serve(Deserialize<ExternalCall>(call)));

        private ExternalAnswer Serve(ExternalCall call)
        {
            Func<(byte[], string, int, Guid), byte[]> operation;
            lock (externalOperations)
                externalOperations.TryGetValue((call.Service, call.Operation), out operation);
            if (operation == null)
                return new ExternalAnswer { Reason = ExternalOperationCallingExceptionReason.OperationNotRegistered, Message = $"Operation {call.Service}/{call.Operation} is not registered on {Terminal.Name}." };
            try
            {
                return new ExternalAnswer { Response = operation((call.Request, call.Plugin, call.ModuleId, call.TerminalId)) };
            }
            catch (SerializationException ex)
            {
                return new ExternalAnswer { IsSerializationError = true, Message = ex.Message };
            }
            catch (Exception ex)
            {
                return new ExternalAnswer { Reason = ExternalOperationCallingExceptionReason.OperationFailed, Message = ex.Message };
            }
        }

        private static byte[] Serialize<T>(T value, IEnumerable<Type> knownTypes = null) => Serialize(typeof(T), value, knownTypes);

        private static byte[] Serialize(Type type, object value, IEnumerable<Type> knownTypes)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(type, knownTypes ?? Type.EmptyTypes).WriteObject(stream, value);
                return stream.ToArray();
            }
        }

        private static T Deserialize<T>(byte[] data, IEnumerable<Type> knownTypes = null) => (T)Deserialize(typeof(T), data, knownTypes);

        private static object Deserialize(Type type, byte[] data, IEnumerable<Type> knownTypes)
        {
            using (var stream = new MemoryStream(data ?? new byte[0]))
                return new DataContractSerializer(type, knownTypes ?? Type.EmptyTypes).ReadObject(stream);
        }

        [DataContract]
        private sealed class ExternalCall
        {
            [DataMember] public string Plugin { get; set; }
            [DataMember] public int ModuleId { get; set; }
            [DataMember] public Guid TerminalId { get; set; }
            [DataMember] public string Service { get; set; }
            [DataMember] public string Operation { get; set; }
            [DataMember] public byte[] Request { get; set; }
        }

        [DataContract]
        private sealed class ExternalAnswer
        {
            [DataMember] public byte[] Response { get; set; }
            [DataMember] public ExternalOperationCallingExceptionReason? Reason { get; set; }
            [DataMember] public bool IsSerializationError { get; set; }
            [DataMember] public string Message { get; set; }
        }
    }
}
