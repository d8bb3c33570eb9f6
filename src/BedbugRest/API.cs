using System;
using System.Text;
using BestHTTP;
using LitJson;
using UnityEngine;

namespace BedbugRest
{
    /// <summary>
    /// The REST client of every screen: one BestHTTP request a call, the answer handed to the
    /// caller's callback on the loop. Bodies are the LitJson text of the given object or Hashtable.
    /// </summary>
    public static class API
    {
        public static void GetAll(string url, OnRequestFinishedDelegate callback)
        {
            Send(url, HTTPMethods.Get, null, callback, null);
        }

        public static void GetOne(string url, OnRequestFinishedDelegate callback)
        {
            Send(url, HTTPMethods.Get, null, callback, null);
        }

        /// <summary>
        /// Address and id are joined with exactly one slash, whether the address ends with one or not.
        /// </summary>
        public static void GetOneByID(string url, string id, OnRequestFinishedDelegate callback)
        {
            Send(url.TrimEnd('/') + "/" + id.TrimStart('/'), HTTPMethods.Get, null, callback, null);
        }

        public static void PostOne(string url, object body, OnRequestFinishedDelegate callback, string token = null)
        {
            Send(url, HTTPMethods.Post, body, callback, token);
        }

        public static void PostOneCard(string url, object body, OnRequestFinishedDelegate callback)
        {
            Send(url, HTTPMethods.Post, body, callback, null);
        }

        public static void PutOne(string url, object body, OnRequestFinishedDelegate callback, string token = null)
        {
            Send(url, HTTPMethods.Put, body, callback, token);
        }

        public static void Delete(string url, OnRequestFinishedDelegate callback)
        {
            Send(url, HTTPMethods.Delete, null, callback, null);
        }

        public static void Log(string text)
        {
            Debug.Log(text);
        }

        static void Send(string url, HTTPMethods method, object body, OnRequestFinishedDelegate callback, string token)
        {
            HTTPRequest request = new HTTPRequest(new Uri(url), method, callback);
            if (body != null)
            {
                request.AddHeader("Content-Type", "application/json");
                request.RawData = Encoding.UTF8.GetBytes(JsonMapper.ToJson(body));
            }
            if (!string.IsNullOrEmpty(token))
                request.AddHeader("x-access-token", token);
            request.Send();
        }
    }
}
