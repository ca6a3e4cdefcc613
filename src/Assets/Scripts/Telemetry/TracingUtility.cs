/*
 * Builds one tracer provider at static initialization that records activities from the OA-App
 * source and prints them to the console. TraceOperationAsync wraps an async call in an activity
 * carrying the given tags; AddEvent attaches an event to whatever activity is current.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using OpenTelemetry;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;

namespace Telemetry
{
    public static class TracingUtility
    {
        public const string SourceName = "OA-App";
        public static readonly ActivitySource Source = new ActivitySource(SourceName);
        private static readonly TracerProvider tracerProvider = Sdk.CreateTracerProviderBuilder()
            .SetResourceBuilder(ResourceBuilder.CreateDefault().AddService("oa-app"))
            .AddSource(SourceName)
            .AddConsoleExporter()
            .Build();

        public static async Task TraceOperationAsync(string operationName, Func<Activity, Task> operation, Dictionary<string, object> tags = null)
        {
            using Activity activity = Source.StartActivity(operationName);
            // A null tag dictionary is treated as empty.
            foreach (var tag in tags ?? new Dictionary<string, object>())
            {
                activity?.SetTag(tag.Key, tag.Value);
            }

            try
            {
                await operation(activity);
            }
            catch (Exception ex)
            {
                // The activity is marked as failed with the exception recorded, then throw
                // rethrows with the original stack.
                activity?.SetStatus(ActivityStatusCode.Error, ex.Message);
                activity?.AddException(ex);
                throw;
            }
        }

        public static void AddEvent(string eventName, Dictionary<string, object> attributes = null)
        {
            // Without a current activity the event is dropped.
            Activity.Current?.AddEvent(new ActivityEvent(eventName, tags: new ActivityTagsCollection(attributes ?? new Dictionary<string, object>())));
        }
    }
}
