/*
 * Contract for sending analytics events by id, with parameters given as strings, as articles plus
 * strings, as a dictionary, or from an unhandled exception.
 */
using System;
using System.Collections.Generic;
using LanveTro.App.Model;

namespace LanveTro.App.Helpers
{
    public interface IFirebaseConnect
    {
        void SendEvent(UnhandledExceptionEventArgs e);
        void SendEvent(string eventId);
        void SendEvent(string eventId, params string[] parms);
        void SendEvent(string eventId, IEnumerable<Article> articles, params string[] parms);
        void SendEvent(string eventId, Dictionary<string, string> parameters);
    }
}
