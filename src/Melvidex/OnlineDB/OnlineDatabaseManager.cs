/*
 * Talks to the online database over HTTP. Login, create and delete go through Send, which maps the
 * reply to a ResponseType, while the user list is read as JSON. Each URL is serverUrl plus a path,
 * so serverUrl must be set, ending in a slash, before the first call. All instances share one
 * HttpClient.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Melvidex.OnlineDB.Requests;
using UnityEngine;

namespace Melvidex.OnlineDB
{
    public class OnlineDatabaseManager : MonoBehaviour
    {
        public static OnlineDatabaseManager instance;
        public string serverUrl;

        private static readonly HttpClient client = new HttpClient();

        private void Awake()
        {
            instance = this;
        }

        public Task<ResponseType> Login(string username, string password)
        {
            return Send(HttpMethod.Post, "login", new { username, password });
        }

        public Task<ResponseType> CreateUser(string username, string password)
        {
            return Send(HttpMethod.Post, "users", new { username, password });
        }

        public Task<ResponseType> DeleteUser(string username)
        {
            // The name is escaped into the path, so "a b" goes out as users/a%20b.
            return Send(HttpMethod.Delete, "users/" + Uri.EscapeDataString(username), null);
        }

        // The accounts on the server; none when it can't be reached.
        public async Task<UserListResponse> GetUserListAsync()
        {
            try
            {
                // A failure status also throws HttpRequestException here and so yields an empty
                // list; a body that is not the expected JSON throws to the caller.
                return await client.GetFromJsonAsync<UserListResponse>(serverUrl + "users");
            }
            catch (HttpRequestException e)
            {
                Debug.LogError(e.Message);
                return new UserListResponse();
            }
        }

        private async Task<ResponseType> Send(HttpMethod method, string path, object body)
        {
            var request = new HttpRequestMessage(method, serverUrl + path);
            if (body != null) request.Content = JsonContent.Create(body);
            try
            {
                var response = await client.SendAsync(request);
                if (response.IsSuccessStatusCode) return ResponseType.Success;
                // 401 means refused credentials (NAK); every other failure status, such as 409 for
                // a taken name, is Error.
                return response.StatusCode == HttpStatusCode.Unauthorized ? ResponseType.NAK : ResponseType.Error;
            }
            catch (HttpRequestException)
            {
                return ResponseType.Offline;
            }
        }
    }
}
