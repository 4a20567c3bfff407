/*
 * Hands out one WebClient at a time so HTTP requests run in order. Request queues a callback.
 * Every half second Updater, if the client is not in use, disposes the previous one, creates a new
 * WebClient and Token, and calls the oldest request with them. That request stays at the head of
 * the queue until its token is returned, which removes it and frees the client for the next tick.
 */
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

namespace Torlara
{
    internal class WebClientResource : MonoBehaviour
    {
        private object QUEUE_LOCK = new object();

        private static WebClient resource = null;
        private Token token;

        private static List<Action<WebClient, Token>> accessRequestQueue = new List<Action<WebClient, Token>>();

        private static bool resourceInUse = false;

        private static WebClientResource instance;
        public static WebClientResource Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject resourceObject = new GameObject("WEBCLIENT_RESOURCE");
                    instance = resourceObject.AddComponent<WebClientResource>();
                }
                return instance;
            }
        }

        public class Token
        {
            private int id;
            private WebClientResource resource;

            public Token(WebClientResource _resource)
            {
                id = UnityEngine.Random.Range(999, 9999);
                resource = _resource;
            }

            public void Return()
            {
                resource.ReturnToken(this);
            }

            /// <summary>
            /// Compares only the random ids, which fall in 999 to 9998.
            /// </summary>
            public bool Equals(Token otherToken)
            {
                if (otherToken.id == id) return true;
                return false;
            }
        }


        private void Awake()
        {
            InvokeRepeating("Updater", 0.001f, 0.5f);
        }

        private void Updater()
        {
            lock (QUEUE_LOCK)
            {
                // Nothing is handed out while the queue is empty or while the previous holder has
                // not returned its token.
                if (accessRequestQueue.Count == 0 || resourceInUse) return;

                if (resource.IsNotNull())
                {
                    resource.Terminate();
                    resource = null;
                }

                // A fresh WebClient for each request means event handlers attached by the previous
                // user do not carry over.
                resource = new WebClient();
                token = new Token(this);

                resourceInUse = true;
                // The head callback stays in the list; it is removed only when its token comes
                // back.
                accessRequestQueue[0](resource, token);
            }
        }

        public void Request(Action<WebClient, Token> callback)
        {
            lock (QUEUE_LOCK)
            {
                accessRequestQueue.Add(callback);
            }
        }

        public void ReturnToken(Token _token)
        {
            // A token whose id differs from the latest grant is ignored, leaving the client marked
            // as in use.
            if (token.Equals(_token))
            {
                // A request that never returns its token therefore blocks every later request.
                if (accessRequestQueue[0].IsNotNull()) accessRequestQueue.RemoveAt(0);

                resourceInUse = false;
            }
        }
    }
}
