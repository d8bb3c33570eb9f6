// Stand-in for BestHTTP's HTTPRequest: a real request over System.Net.Http, answered on the player's loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest
    {
        /// <summary>
        /// One shared client with a fixed 10-second timeout for every request; unlike BestHTTP's
        /// request, this stub has no per-request Timeout or ConnectTimeout setting.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
            : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public Uri Uri { get; private set; }

        public HTTPMethods MethodType { get; set; }

        public OnRequestFinishedDelegate Callback { get; set; }

        public byte[] RawData { get; set; }

        public void AddHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// Counts as pending network work from here until the callback has run on the loop. With
        /// GAME_SERVER set the request goes there (path and query kept, the original address in
        /// X-Original-Url). No answer calls back with a null response.
        /// </summary>
        public HTTPRequest Send()
        {
            HttpRequestMessage message = BuildMessage();
            Player.BeginPending();
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                try
                {
                    using (HttpResponseMessage answer = await client.SendAsync(message))
                    {
                        byte[] data = await answer.Content.ReadAsByteArrayAsync();
                        response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, data);
                    }
                }
                catch (Exception)
                {
                    // Any failure, a timeout included, gives a null response and the exception is
                    // dropped; unlike BestHTTP, the request has no State or Exception to tell why.
                    response = null;
                }
                Player.Post(() =>
                {
                    try
                    {
                        if (Callback != null)
                            Callback(this, response);
                    }
                    finally
                    {
                        Player.EndPending();
                    }
                });
            });
            return this;
        }

        HttpRequestMessage BuildMessage()
        {
            Uri target = Uri;
            string server = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (!string.IsNullOrEmpty(server))
                target = new Uri(server.TrimEnd('/') + Uri.PathAndQuery);

            var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), target);
            if (target != Uri)
                message.Headers.TryAddWithoutValidation("X-Original-Url", Uri.AbsoluteUri);
            if (RawData != null)
                message.Content = new ByteArrayContent(RawData);
            foreach (var header in headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                {
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }
    }
}
