/*
 * Serves a small HTTP config editor: a background thread accepts requests on localhost at the
 * given port and handles them one at a time. GET / returns a page holding the current config as
 * indented JSON in a textarea; its buttons POST the text to /api/config or call /api/reload. A
 * posted config is checked and given tiers on the listener thread. The file write, config reload
 * and track reload are then queued through OminousPlugin.RunOnMainThread. Stop closes the
 * listener, which ends the serving thread.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Logger = Jotunn.Logger;

namespace Ominous
{
    /// <summary>
    /// The config editor on http://localhost:{port}/, served from a background thread; what changes the
    /// plug-in goes through OminousPlugin.RunOnMainThread to the main thread.
    /// </summary>
    public class OminousWebGui
    {
        /// <summary>
        /// Handle fills the {config} placeholder with HTML-encoded JSON. The script reaches the
        /// textarea and the answer element by their ids as global names.
        /// </summary>
        private const string Page = @"<!DOCTYPE html>
<html><head><meta charset=""utf-8""><title>Ominous</title></head><body>
<h1>Ominous config</h1>
<textarea id=""config"" rows=""40"" cols=""100"">{config}</textarea><br>
<button onclick=""send('/api/config', config.value)"">Save</button>
<button onclick=""send('/api/reload', '')"">Reload tracks</button>
<pre id=""answer""></pre>
<script>
function send(url, body) {
  fetch(url, { method: 'POST', body: body })
    .then(r => r.text().then(t => answer.textContent = r.status + ' ' + t))
    .catch(e => answer.textContent = e);
}
</script></body></html>";

        private readonly OminousPlugin m_plugin;
        private readonly int m_port;
        private HttpListener m_listener;

        public OminousWebGui(OminousPlugin plugin, int port)
        {
            m_plugin = plugin;
            m_port = port;
        }

        public void Start()
        {
            try
            {
                m_listener = new HttpListener();
                m_listener.Prefixes.Add($"http://localhost:{m_port}/");
                m_listener.Start();
                // The thread gets its own reference, so it keeps its listener even after Stop
                // clears the field.
                HttpListener listener = m_listener;
                new Thread(() => Serve(listener)) { IsBackground = true, Name = "Ominous web GUI" }.Start();
                Logger.LogInfo($"[Ominous] Web GUI listening on http://localhost:{m_port}/");
            }
            catch (Exception e)
            {
                // On failure, for example a port already in use, the field is left null, so Stop
                // does nothing.
                Logger.LogError($"[Ominous] Web GUI failed to start on port {m_port}: {e.Message}");
                m_listener = null;
            }
        }

        public void Stop()
        {
            m_listener?.Close();
            m_listener = null;
        }

        private void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is closed, and that ends this loop and the
                // thread.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }

                try { Handle(context); }
                catch (Exception e)
                {
                    Logger.LogWarning("[Ominous] Web GUI request failed: " + e.Message);
                    // A request that throws, for example a posted value of the wrong type making
                    // ToObject fail, is logged and its connection dropped without a reply.
                    context.Response.Abort();
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            // The route is built from the method and the path, without the query string, for
            // example "POST /api/config". It must match exactly, so "/api/config/" gives a 404.
            string route = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
            switch (route)
            {
                case "GET /":
                    // Encoding keeps a "<" or "&" in the JSON, for example in a track name, from
                    // breaking out of the textarea.
                    string config = WebUtility.HtmlEncode(JsonConvert.SerializeObject(OminousConfig.Data, Formatting.Indented));
                    Reply(context, 200, Page.Replace("{config}", config), "text/html");
                    break;
                case "GET /api/config":
                    Reply(context, 200, JsonConvert.SerializeObject(OminousConfig.Data, Formatting.Indented), "application/json");
                    break;
                case "POST /api/config":
                    SaveConfig(context);
                    break;
                case "POST /api/reload":
                    // The reply goes out at once; the reload itself waits for the main thread.
                    m_plugin.RunOnMainThread(m_plugin.ReloadTracks);
                    Reply(context, 200, "Reloading tracks.");
                    break;
                default:
                    Reply(context, 404, "Not found: " + route);
                    break;
            }
        }

        private void SaveConfig(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();

            JObject posted;
            try { posted = JObject.Parse(body); }
            catch (JsonException e)
            {
                Reply(context, 400, "Unreadable config: " + e.Message);
                return;
            }
            // This is the only structural check. Other fields missing from the JSON keep
            // OminousConfigData's defaults, such as false and 0.
            if (!(posted["Creatures"] is JArray))
            {
                Reply(context, 400, "The config has no Creatures list.");
                return;
            }

            OminousConfigData data = posted.ToObject<OminousConfigData>();

            foreach (CreatureOminousEntry entry in data.Creatures)
            {
                // Entries with a Tier of 0 or less get an inferred tier here, so the file stores
                // the inferred value.
                if (entry.Tier <= 0) entry.Tier = OminousConfig.InferTierForCreature(entry.Prefab, entry.Biome);
            }
            string json = JsonConvert.SerializeObject(data, Formatting.Indented);
            // The closure captures only the finished JSON string. On the main thread the file is
            // written before Load so Load reads the new file, and the tracks reload last.
            m_plugin.RunOnMainThread(() =>
            {
                File.WriteAllText(OminousConfig.ConfigPath, json);
                OminousConfig.Load();
                m_plugin.ReloadTracks();
            });
            // The 200 is sent before the main thread has written the file, so a failed write is
            // not reported to the browser.
            Reply(context, 200, "Saved; the plug-in uses it from its next frame.");
        }

        private static void Reply(HttpListenerContext context, int status, string text, string contentType = "text/plain")
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Closing the response ends the request, so each request must get exactly one Reply.
            context.Response.Close();
        }
    }
}
