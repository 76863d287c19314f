using System;
using System.Linq;
using System.Management.Automation;
using System.Net.Http;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using SharePointOnline;
using Xunit;

namespace SharePointOnlineCmdlets.Tests
{
    /// <summary>
    /// Starts a fresh stand-in on a free port and runs scripts in a runspace with the module
    /// imported and $ctx signed in to the root web as admin, the way a user types them.
    /// </summary>
    public abstract class CmdletTest : IDisposable
    {
        readonly WebApplication app = StandIn.Build(new[] { "--urls", "http://127.0.0.1:0" });
        protected readonly string Url;

        protected CmdletTest()
        {
            app.StartAsync().Wait();
            Url = app.Urls.First();
        }

        // Runs the script and joins its output lines; any error stops it and throws.
        protected string Run(string script)
        {
            using (var ps = PowerShell.Create())
            {
                ps.AddScript("$ErrorActionPreference = 'Stop'; Import-Module '" + typeof(GetSPOContext).Assembly.Location + "'; $url = '" + Url
                    + "'; $ctx = Get-SPOContext $url admin@contoso.onmicrosoft.com pass@word1\n" + script);
                return string.Join("\n", ps.Invoke().Select(o => o?.ToString()));
            }
        }

        protected string Fails(string script)
        {
            return Assert.ThrowsAny<Exception>(() => Run(script)).Message;
        }

        protected JsonNode State()
        {
            using (var http = new HttpClient())
            {
                return JsonNode.Parse(http.GetStringAsync(Url + "/_state").Result);
            }
        }

        protected JsonNode Site(int index)
        {
            return State()["Sites"][index];
        }

        public void Dispose()
        {
            app.StopAsync().Wait();
        }
    }
}
