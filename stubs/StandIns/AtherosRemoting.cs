// Stand-in for Atheros.Remoting, the maker's IPC between Brilerel and the AWiC helper programs: a small working
// replacement over TCP on the loopback. A message is one line, "NAME<TAB>SOURCE<TAB>PARAMETER", where PARAMETER is the
// parameter as XmlSerializer writes it, without line breaks (empty for none). Commands go to AWiC, events come back.
namespace Atheros.Remoting
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.Serialization;
    using Brilerel.Infrastructure;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MarkupCommandAttribute : Attribute
    {
        public MarkupCommandAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MarkupEventAttribute : Attribute
    {
        public MarkupEventAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class MarkupEventHandlerAttribute : Attribute
    {
        public MarkupEventHandlerAttribute(Type eventType)
        {
            this.EventType = eventType;
        }

        public Type EventType { get; private set; }
    }

    /// <summary>The parameter of a message that carries none.</summary>
    public sealed class Nil
    {
    }

    public interface IMarkupCommand
    {
        string Source { get; set; }

        object Parameter { get; }
    }

    public interface IMarkupEvent
    {
        object Parameter { get; set; }
    }

    public abstract class MarkupCommandBase<T> : IMarkupCommand
    {
        public string Source { get; set; }

        public T Parameter { get; set; }

        object IMarkupCommand.Parameter
        {
            get { return this.Parameter; }
        }
    }

    public abstract class MarkupEventBase<T> : IMarkupEvent
    {
        public T Parameter { get; set; }

        object IMarkupEvent.Parameter
        {
            get { return this.Parameter; }
            set { this.Parameter = (T)value; }
        }
    }

    public interface IDataHandler<TData, TContext>
    {
        void Process(TData data, TContext context);
    }

    /// <summary>The wire format: what both ends of the IPC read and write.</summary>
    public static class MarkupMessage
    {
        static readonly Dictionary<Type, XmlSerializer> _serializers = new Dictionary<Type, XmlSerializer>();

        public static string Format(string name, string source, string parameterXml)
        {
            var parameter = (parameterXml ?? string.Empty).Replace("\r", "&#xD;").Replace("\n", "&#xA;");
            return name + "\t" + source + "\t" + parameter;
        }

        public static bool TryParse(string line, out string name, out string source, out string parameterXml)
        {
            var fields = line.Split(new[] { '\t' }, 3);
            name = fields[0];
            source = fields.Length > 1 ? fields[1] : string.Empty;
            parameterXml = fields.Length > 2 ? fields[2] : string.Empty;
            return fields.Length == 3;
        }

        public static string ToXml(object parameter)
        {
            if (parameter == null)
            {
                return string.Empty;
            }

            var text = new StringBuilder();
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize };
            using (var writer = XmlWriter.Create(text, settings))
            {
                Serializer(parameter.GetType()).Serialize(writer, parameter);
            }

            return text.ToString();
        }

        public static object FromXml(string parameterXml, Type type)
        {
            if (string.IsNullOrEmpty(parameterXml))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            using (var reader = new StringReader(parameterXml))
            {
                return Serializer(type).Deserialize(reader);
            }
        }

        static XmlSerializer Serializer(Type type)
        {
            lock (_serializers)
            {
                XmlSerializer serializer;
                if (!_serializers.TryGetValue(type, out serializer))
                {
                    serializer = new XmlSerializer(type);
                    _serializers.Add(type, serializer);
                }

                return serializer;
            }
        }
    }

    public enum IpcState
    {
        Unavailable,
        Available,
    }

    public interface IIpc
    {
        IpcState State { get; }
    }

    public sealed class CommandTransmitter<TContext>
    {
        readonly List<Func<IMarkupCommand, TContext, bool>> _filters = new List<Func<IMarkupCommand, TContext, bool>>();
        readonly Action<string> _write;

        internal CommandTransmitter(Action<string> write)
        {
            _write = write;
        }

        /// <summary>Adds a filter that every command passes before it is sent; a filter that returns false drops it.</summary>
        public void AddDataFilter(Func<IMarkupCommand, TContext, bool> filter)
        {
            _filters.Add(filter);
        }

        public void SendData(IMarkupCommand command, TContext context)
        {
            foreach (var filter in _filters)
            {
                if (!filter(command, context))
                {
                    return;
                }
            }

            var name = command.GetType().GetCustomAttribute<MarkupCommandAttribute>().Name;
            _write(MarkupMessage.Format(name, command.Source, MarkupMessage.ToXml(command.Parameter)));
        }
    }

    public sealed class EventProcessor<TContext>
    {
        readonly Dictionary<string, List<KeyValuePair<Type, Action<IMarkupEvent, TContext>>>> _handlers =
            new Dictionary<string, List<KeyValuePair<Type, Action<IMarkupEvent, TContext>>>>();

        internal EventProcessor()
        {
        }

        /// <summary>Adds a handler for the event type that its method's [MarkupEventHandler] names.</summary>
        public void AddEventHandler(Action<IMarkupEvent, TContext> handler)
        {
            var eventType = handler.Method.GetCustomAttribute<MarkupEventHandlerAttribute>().EventType;
            var name = eventType.GetCustomAttribute<MarkupEventAttribute>().Name;

            List<KeyValuePair<Type, Action<IMarkupEvent, TContext>>> handlers;
            if (!_handlers.TryGetValue(name, out handlers))
            {
                handlers = new List<KeyValuePair<Type, Action<IMarkupEvent, TContext>>>();
                _handlers.Add(name, handlers);
            }

            handlers.Add(new KeyValuePair<Type, Action<IMarkupEvent, TContext>>(eventType, handler));
        }

        internal void Process(string name, string parameterXml, TContext context)
        {
            List<KeyValuePair<Type, Action<IMarkupEvent, TContext>>> handlers;
            if (!_handlers.TryGetValue(name, out handlers))
            {
                return;
            }

            foreach (var handler in handlers)
            {
                try
                {
                    var markupEvent = (IMarkupEvent)Activator.CreateInstance(handler.Key);
                    var parameterType = handler.Key.GetProperty("Parameter").PropertyType;
                    markupEvent.Parameter = MarkupMessage.FromXml(parameterXml, parameterType);
                    handler.Value(markupEvent, context);
                }
                catch (Exception e)
                {
                    Logging.Warn("EventProcessor: the handler of {0} failed: {1}", name, e);
                }
            }
        }
    }

    /// <summary>
    /// The client side of an AWiC program's IPC: connects to the port on the loopback in the background, again about
    /// once a second while nothing listens and after the peer goes.
    /// </summary>
    public abstract class ProxyBase<TContext> : IIpc, IDisposable
    {
        readonly int _port;
        readonly object _writeLock = new object();
        SynchronizationContext _synchronizationContext;
        TextWriter _writer;
        TcpClient _client;
        volatile bool _isDisposed;

        protected ProxyBase(int port)
        {
            _port = port;
        }

        public IpcState State { get; private set; }

        protected IIpc Ipc
        {
            get { return this; }
        }

        protected CommandTransmitter<TContext> CommandTransmitter { get; private set; }

        protected EventProcessor<TContext> EventProcessor { get; private set; }

        protected abstract TContext Context { get; }

        protected abstract void ConfigureCommandTransmitter();

        protected abstract void ConfigureEventProcessor();

        protected abstract void OnIpcStateChanged(IIpc ipc);

        protected void Initialize()
        {
            _synchronizationContext = SynchronizationContext.Current;
            this.CommandTransmitter = new CommandTransmitter<TContext>(this.Write);
            this.EventProcessor = new EventProcessor<TContext>();
            this.ConfigureCommandTransmitter();
            this.ConfigureEventProcessor();

            new Thread(this.Run) { IsBackground = true, Name = "IPC " + _port }.Start();
        }

        void Run()
        {
            while (!_isDisposed)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, _port);
                        var stream = client.GetStream();
                        lock (_writeLock)
                        {
                            _client = client;
                            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                        }

                        this.SetState(IpcState.Available);
                        var reader = new StreamReader(stream, Encoding.UTF8);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string name, source, parameterXml;
                            MarkupMessage.TryParse(line, out name, out source, out parameterXml);
                            this.Dispatch(() => this.EventProcessor.Process(name, parameterXml, this.Context));
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.Info("IPC {0}: {1}", _port, e.Message);
                }

                lock (_writeLock)
                {
                    _writer = null;
                    _client = null;
                }

                if (this.State == IpcState.Available)
                {
                    this.SetState(IpcState.Unavailable);
                }

                if (!_isDisposed)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        void SetState(IpcState state)
        {
            this.State = state;
            this.Dispatch(() => this.OnIpcStateChanged(this));
        }

        void Dispatch(Action action)
        {
            if (_synchronizationContext != null)
            {
                _synchronizationContext.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }

        void Write(string line)
        {
            lock (_writeLock)
            {
                try
                {
                    if (_writer != null)
                    {
                        _writer.WriteLine(line);
                    }
                }
                catch (IOException e)
                {
                    Logging.Info("IPC {0}: {1}", _port, e.Message);
                }
            }
        }

        /// <summary>Closes the connection and stops connecting again.</summary>
        public void Dispose()
        {
            _isDisposed = true;
            lock (_writeLock)
            {
                if (_client != null)
                {
                    _client.Close();
                }
            }
        }
    }
}
