// Stand-in for Unity Cloud Save, not the service: keeps saved player data in memory, as JSON with its
// access class, by the signed-in player's id.
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.CloudSave.Models.Data.Player;
using Unity.Services.Core;
using UnityEngine;

namespace Unity.Services.CloudSave
{
    public class CloudSaveService
    {
        public static CloudSaveService Instance { get; } = new CloudSaveService();

        public DataService Data { get; } = new DataService();
    }

    public class DataService
    {
        public PlayerDataService Player { get; } = new PlayerDataService();
    }

    public class PlayerDataService
    {
        internal readonly Dictionary<string, Dictionary<string, (string json, string accessClass)>> saved = new Dictionary<string, Dictionary<string, (string, string)>>();

        /// <summary>
        /// Refuses when no player is signed in.
        /// </summary>
        public Task SaveAsync(IDictionary<string, object> data, SaveOptions options)
        {
            string playerId = AuthenticationService.Instance.PlayerId ?? throw new RequestFailedException(401, "No player is signed in");
            if (!saved.ContainsKey(playerId)) saved[playerId] = new Dictionary<string, (string, string)>();
            foreach (KeyValuePair<string, object> item in data)
            {
                saved[playerId][item.Key] = (JsonSerializer.Serialize(item.Value), options.accessClass);
            }
            Debug.Log("Saved " + string.Join(", ", data.Keys));
            // The task is already complete, unlike Cloud Save, whose save waits on a request to
            // the service.
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.CloudSave.Models.Data.Player
{
    public class PublicWriteAccessClassOptions
    {
        internal readonly string name = "public";
    }

    public class SaveOptions(PublicWriteAccessClassOptions options)
    {
        internal string accessClass => options.name;
    }
}
