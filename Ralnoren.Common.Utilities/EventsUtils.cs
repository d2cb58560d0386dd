/*
 * Runs a supplied event callback on a thread-pool task so the caller does not wait for it, and
 * writes any exception the callback throws to the tracer instead of letting it escape.
 */
using IEX.Utilities;
using System;
using System.Threading.Tasks;

namespace Ralnoren.Common.Utilities
{
    public static class EventsUtils
    {
        public static void SafeEventInvokation(Action eventInvocation)
        {
            // A null callback is ignored and nothing is queued.
            if (eventInvocation != null)
            {
                Task.Run(() =>
                {
                    try
                    {
                        eventInvocation();
                    }
                    catch (Exception e)
                    {
                        Tracer.Write(Tracer.TraceLevel.Error, "Could not run event handler.", e, "Ralnoren");
                    }
                });
            }
        }
    }
}
