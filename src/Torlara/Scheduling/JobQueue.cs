/*
 * Runs queued jobs one at a time on a hidden Unity object. Await appends a callback, and every
 * half second ProcessQueue hands the oldest one a fresh Token and marks the queue busy. The queue
 * stays busy until that token comes back through Token.Return. The job leaves the list as soon as
 * it has been called, so it must return its token itself, possibly later from an asynchronous
 * path. Instance builds the object on first access, which runs Awake and creates the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Torlara.Scheduling
{
    public class JobQueue : MonoBehaviour
    {
        private static object QUEUE_LOCK = new object();
        private static List<Action<Token>> queue;
        private static bool isFree = true;
        private static Token token;

        public class Token
        {
            private int id;
            private JobQueue scheduler;

            public Token(JobQueue scheduler)
            {
                // UnityEngine.Random.Range with ints excludes the upper bound, so ids fall in 999
                // to 9998, and Compare looks only at the id.
                id = UnityEngine.Random.Range(999, 9999);
                this.scheduler = scheduler;
            }

            public void Return() { scheduler.AcceptReturnToken(this); }

            public bool Compare(Token otherToken)
            {
                if (id == otherToken.id) return true;
                return false;
            }
        }

        private static JobQueue instance;
        public static JobQueue Instance
        {
            get
            {
                // JobQueue is a MonoBehaviour, so this uses Unity's null check, which also treats
                // a destroyed instance as null.
                if (instance == null)
                {
                    GameObject scheduler = new GameObject("JobQueueManager");
                    scheduler.SetActive(false); //Just to disable Awake()
                    instance = scheduler.AddComponent<JobQueue>();
                    scheduler.SetActive(true); //Awake() well be called upon setting it to active.
                }
                return instance;
            }
        }



        public void Init()
        {
        }

        public void Awake()
        {
            // The list exists only after Awake, which reaching Instance triggers.
            queue = new List<Action<Token>>();
            InvokeRepeating("ProcessQueue", 0.001f, 0.5f);
        }

        public void ProcessQueue()
        {
            lock (QUEUE_LOCK)
            {
                // Nothing runs while the queue is empty or while the previous job still holds its
                // token.
                if (queue.Count == 0 || !isFree) return;

                isFree = false;
                token = new Token(this);
                try
                {
                    queue[0](token);
                }
                catch
                {
                    // If a job throws, the queue is freed so the next job can run. The finally
                    // block still removes the failed job before the exception goes on.
                    isFree = true;
                    throw;
                }
                finally
                {
                    queue.RemoveAt(0);
                }
            }
        }

        public void Await(Action<Token> callback)
        {
            lock (QUEUE_LOCK)
            {
                try
                {
                    queue.Add(callback);
                }
                catch(Exception e)
                {
                    Debug.Log(e.Message + "\n" + e.StackTrace);
                }
            }
        }

        public void AcceptReturnToken(Token returnedToken)
        {
            // Only the most recently issued token frees the queue; a stale one just logs an error.
            if (token.Compare(returnedToken))
            {
                isFree = true;
            }
            else
            {
                Debug.LogError("Invalid JobQueue token received.");
            }
        }

    }
}
