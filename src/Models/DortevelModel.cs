using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace VallaLia.Models
{
    public class DortevelModel
    {
        public static DortevelPayload DortevelPayload { get; set; }

        /// <summary>
        /// Downloads the payload JSON at url. Throws when it can't, so the caller can try another url.
        /// </summary>
        public static void UpdateModel(string url)
        {
            using (var client = new WebClient())
            {
                DortevelPayload = JsonConvert.DeserializeObject<DortevelPayload>(client.DownloadString(url))
                                  ?? throw new InvalidDataException("Empty payload at " + url);
            }
        }
    }

    public class DortevelPayload
    {
        public List<DortevelNews> News { get; set; }
        public DortevelConfig Config { get; set; }
        public List<DortevelFile> Files { get; set; }
    }

    public class DortevelNews
    {
        public string ImageUrl { get; set; }
        public string Url { get; set; }
    }

    public class DortevelConfig
    {
        public string LauncherVersion { get; set; }
        public string ClientVersion { get; set; }

        /// <summary>
        /// Index into the launcher's client resource urls
        /// </summary>
        public int ClientSource { get; set; }
        public string DiscordInviteLink { get; set; }
        public List<LoginServer> LoginServers { get; set; }
        public List<DortevelOperation> Operations { get; set; }
    }

    /// <summary>
    /// A file operation run after an install or update: Type "delete" removes File, "rename" moves it to Value.
    /// </summary>
    public class DortevelOperation
    {
        public string Type { get; set; }
        public string File { get; set; }
        public string Value { get; set; }
    }
}
