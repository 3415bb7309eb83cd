// Stand-in for Unity Analytics' Unity.Services.Analytics (AnalyticsService, IAnalyticsService, ConsentCheckException): events are recorded in memory and logged, none are sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        Task<List<string>> CheckForRequiredConsents();
        void CustomData(string eventName, IDictionary<string, object> eventParams);
        void Flush();
    }

    public class ConsentCheckException : Exception
    {
        public ConsentCheckException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>One CustomData event as recorded by the stand-in.</summary>
    public sealed class RecordedEvent
    {
        public RecordedEvent(string name, IReadOnlyDictionary<string, object> parameters)
        {
            Name = name;
            Parameters = parameters;
        }

        public string Name { get; }
        public IReadOnlyDictionary<string, object> Parameters { get; }

        public override string ToString()
        {
            return Name + " {" + string.Join(", ", Parameters.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }

    public static class AnalyticsService
    {
        private static readonly List<RecordedEvent> s_recorded = new List<RecordedEvent>();
        private static readonly List<RecordedEvent> s_pending = new List<RecordedEvent>();
        private static readonly List<RecordedEvent> s_flushed = new List<RecordedEvent>();

        public static IAnalyticsService Instance { get; } = new InMemoryAnalyticsService();

        /// <summary>Every event recorded by CustomData, in order (only Reset clears it).</summary>
        public static IReadOnlyList<RecordedEvent> Recorded => s_recorded;

        /// <summary>Events recorded since the last Flush.</summary>
        public static IReadOnlyList<RecordedEvent> Pending => s_pending;

        /// <summary>Events that a Flush has sent, in order.</summary>
        public static IReadOnlyList<RecordedEvent> Flushed => s_flushed;

        public static void Reset()
        {
            s_recorded.Clear();
            s_pending.Clear();
            s_flushed.Clear();
        }

        private sealed class InMemoryAnalyticsService : IAnalyticsService
        {
            /// <summary>No consent is required in any region here.</summary>
            public Task<List<string>> CheckForRequiredConsents()
            {
                return Task.FromResult(new List<string>());
            }

            public void CustomData(string eventName, IDictionary<string, object> eventParams)
            {
                var parameters = eventParams == null
                    ? new Dictionary<string, object>()
                    : new Dictionary<string, object>(eventParams);
                var recorded = new RecordedEvent(eventName, parameters);
                s_recorded.Add(recorded);
                s_pending.Add(recorded);
                UnityEngine.Debug.Log("Analytics event: " + recorded);
            }

            public void Flush()
            {
                s_flushed.AddRange(s_pending);
                s_pending.Clear();
            }
        }
    }
}
