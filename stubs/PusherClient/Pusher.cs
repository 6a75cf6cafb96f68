// Stand-in for the PusherClient library (README): the members PusherControl (FamilyExporter)
// calls. A subscribed channel receives the events published to it on the live-link relay of
// stubs/WebService on this machine: GET https://{Host}/channels/{channel}?after=N&since=T waits for
// the events after sequence number N published since T (UTC ticks of the subscription) and answers
// [{"seq","channel","event","data"}]. Written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace PusherClient
{
    public class PusherOptions
    {
        /// <summary>
        /// This stub never reads Cluster, whereas PusherClient uses it to choose the server it
        /// connects to.
        /// </summary>
        public string Cluster { get; set; }
        /// <summary>The relay that delivers the channel events.</summary>
        public string Host { get; set; } = "localhost";
    }

    public class Pusher
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        readonly PusherOptions options;
        readonly List<Channel> channels = new List<Channel>();
        bool connected;

        /// <summary>
        /// The application key is ignored here, unlike PusherClient, which uses it to identify the
        /// app whose channels it joins; events come from the relay at options.Host instead.
        /// </summary>
        public Pusher(string applicationKey, PusherOptions options) { this.options = options; }

        public event Action<object, PusherException> Error;

        /// <summary>Starts receiving the events of the channels subscribed so far.</summary>
        public Task ConnectAsync()
        {
            if (!connected)
            {
                connected = true;
                lock (channels) channels.ForEach(Listen);
            }
            // The task is already complete and no connection has been made. In PusherClient it
            // completes once the socket connection is established; here each channel only starts
            // polling in the background.
            return Task.CompletedTask;
        }

        public Task<Channel> SubscribeAsync(string channelName)
        {
            var channel = new Channel(channelName, this);
            lock (channels) channels.Add(channel);
            if (connected) Listen(channel);
            return Task.FromResult(channel);
        }

        public IList<Channel> GetAllChannels()
        {
            lock (channels) return channels.ToList();
        }

        public async Task UnsubscribeAllAsync()
        {
            foreach (Channel channel in GetAllChannels()) await channel.UnsubscribeAsync();
        }

        public Task DisconnectAsync()
        {
            connected = false;
            lock (channels) channels.ForEach(c => c.Stop());
            return Task.CompletedTask;
        }

        internal void Remove(Channel channel)
        {
            lock (channels) channels.Remove(channel);
        }

        /// <summary>Long-polls the relay for the channel until it is stopped; a failed poll is reported and retried.</summary>
        async void Listen(Channel channel)
        {
            CancellationToken stop = channel.Start();
            int after = 0;
            long since = DateTime.UtcNow.Ticks;
            while (!stop.IsCancellationRequested)
            {
                try
                {
                    HttpResponseMessage reply = await http.GetAsync($"https://{options.Host}/channels/{Uri.EscapeDataString(channel.Name)}?after={after}&since={since}", stop);
                    foreach (JObject published in JArray.Parse(await reply.EnsureSuccessStatusCode().Content.ReadAsStringAsync()))
                    {
                        after = (int)published["seq"];
                        channel.Emit(new PusherEvent((string)published["event"], (string)published["data"]));
                    }
                }
                catch (Exception e) when (!stop.IsCancellationRequested)
                {
                    Error?.Invoke(this, new PusherException(e.Message, ErrorCodes.ConnectionError));
                    await Task.Delay(1000);
                }
                catch (Exception) { }
            }
        }
    }

    public class Channel
    {
        readonly Pusher pusher;
        readonly List<KeyValuePair<string, Action<PusherEvent>>> listeners = new List<KeyValuePair<string, Action<PusherEvent>>>();
        CancellationTokenSource listening = new CancellationTokenSource();

        internal Channel(string name, Pusher pusher)
        {
            Name = name;
            this.pusher = pusher;
        }

        public string Name { get; }

        public void Bind(string eventName, Action<PusherEvent> listener)
        {
            lock (listeners) listeners.Add(new KeyValuePair<string, Action<PusherEvent>>(eventName, listener));
        }

        public Task UnsubscribeAsync()
        {
            Stop();
            pusher.Remove(this);
            return Task.CompletedTask;
        }

        internal CancellationToken Start()
        {
            listening = new CancellationTokenSource();
            return listening.Token;
        }

        internal void Stop() => listening.Cancel();

        internal void Emit(PusherEvent pusherEvent)
        {
            List<Action<PusherEvent>> bound;
            lock (listeners) bound = listeners.Where(l => l.Key == pusherEvent.EventName).Select(l => l.Value).ToList();
            bound.ForEach(listener => listener(pusherEvent));
        }
    }

    public class PusherEvent
    {
        internal PusherEvent(string eventName, string data)
        {
            EventName = eventName;
            Data = data;
        }

        public string EventName { get; }
        public string Data { get; }
    }

    public enum ErrorCodes { ConnectionError = 5000 }

    public class PusherException : Exception
    {
        public PusherException(string message, ErrorCodes code) : base(message) { PusherCode = code; }
        public ErrorCodes PusherCode { get; }
    }

    public class ChannelUnauthorizedException : PusherException
    {
        public ChannelUnauthorizedException(string message) : base(message, ErrorCodes.ConnectionError) { }
    }

    public class ChannelAuthorizationFailureException : PusherException
    {
        public ChannelAuthorizationFailureException(string message) : base(message, ErrorCodes.ConnectionError) { }
    }

    public class OperationTimeoutException : PusherException
    {
        public OperationTimeoutException(string message) : base(message, ErrorCodes.ConnectionError) { }
    }

    public class ChannelDecryptionException : PusherException
    {
        public ChannelDecryptionException(string message) : base(message, ErrorCodes.ConnectionError) { }
    }
}
