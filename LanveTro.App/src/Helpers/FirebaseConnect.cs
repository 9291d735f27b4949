using System;
using System.Collections.Generic;
using System.Linq;
using LanveTro.App.Model;

namespace LanveTro.App.Helpers
{
    /// <summary>
    /// Turns each kind of event into one IFirebaseService event with its parameters as key/value pairs.
    /// </summary>
    public class FirebaseConnect : IFirebaseConnect
    {
        private readonly IFirebaseService _firebaseService;

        public FirebaseConnect(IFirebaseService firebaseService)
        {
            _firebaseService = firebaseService;
        }

        public void SendEvent(UnhandledExceptionEventArgs e)
        {
            SendEvent("Exception", new Dictionary<string, string>
            {
                { "Exception", e.ExceptionObject.ToString() },
                { "IsTerminating", e.IsTerminating.ToString() }
            });
        }

        public void SendEvent(string eventId)
        {
            _firebaseService.SendEvent(eventId, null);
        }

        /// <summary>
        /// The params alternate key and value: ("BrandName", "X") gives BrandName=X.
        /// </summary>
        public void SendEvent(string eventId, params string[] parms)
        {
            SendEvent(eventId, ToDictionary(parms));
        }

        /// <summary>
        /// The article numbers go along as one comma separated "Articles" value.
        /// </summary>
        public void SendEvent(string eventId, IEnumerable<Article> articles, params string[] parms)
        {
            var parameters = ToDictionary(parms);
            parameters["Articles"] = string.Join(",", articles.Select(a => a.ArticleNumber));
            SendEvent(eventId, parameters);
        }

        public void SendEvent(string eventId, Dictionary<string, string> parameters)
        {
            _firebaseService.SendEvent(eventId, parameters);
        }

        private static Dictionary<string, string> ToDictionary(string[] parms)
        {
            var parameters = new Dictionary<string, string>();
            for (var i = 0; i + 1 < parms.Length; i += 2)
            {
                parameters[parms[i]] = parms[i + 1];
            }
            return parameters;
        }
    }
}
