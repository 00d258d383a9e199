using System;
using System.Configuration;
using Bugsnag;

namespace Evvavex.Core.Helpers
{
    /// <summary>Reports errors to Bugsnag with the key of the host's appSettings "BugsnagApiKey"; without a key it reports nothing.</summary>
    public class BugsnagManager
    {
        public static readonly BugsnagManager Instance = new BugsnagManager();
        readonly Client client;

        BugsnagManager()
        {
            string apiKey = ConfigurationManager.AppSettings["BugsnagApiKey"];
            if (!string.IsNullOrEmpty(apiKey))
                client = new Client(new Bugsnag.Configuration(apiKey));
        }

        public void Notify(Exception ex)
        {
            if (client != null)
                client.Notify(ex);
        }
    }
}
