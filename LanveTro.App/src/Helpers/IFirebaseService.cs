/*
 * Contract that sends one event id with string key-value parameters.
 */
using System.Collections.Generic;

namespace LanveTro.App.Helpers
{
    public interface IFirebaseService
    {
        void SendEvent(string eventId, IDictionary<string, string> parameters);
    }
}
