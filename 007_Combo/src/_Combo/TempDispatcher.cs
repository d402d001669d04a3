/*
 * Runs callbacks on Unity's main thread. Actions posted from other threads go into a locked
 * backlog list, and this MonoBehaviour's Update swaps that list with the action list and runs each
 * action. Initialize must be called from the main thread before anything is posted; it records
 * that thread's ID and creates a GameObject that is kept across scene loads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using _Core;

namespace _Combo
{

    public class TempDispatcher : MonoBehaviour
    {
        static List<Action> _actions;
        static List<Action> _backlog;

        static TempDispatcher _instance;

        /// <summary>
        /// Volatile so Update can check it without taking the lock and skip the lock when nothing
        /// is queued.
        /// </summary>
        static volatile bool _queued;

        static int _mainThreadId;

        static TempDispatcher()
        {
            _actions = new List<Action>(8);
            _backlog = new List<Action>(8);
        }

        public static bool CurrentlyOnMainThread
        {
            get
            {
                // Before Initialize the ID is 0, so every thread counts as the main one and
                // RunOnMainThread runs actions inline on the caller's thread.
                if (_mainThreadId == 0)
                    return true;

                return ( Thread.CurrentThread.ManagedThreadId == _mainThreadId );
            }
        }

        public static void Initialize()
        {
            // A second call does nothing, so the recorded thread ID and the single GameObject stay
            // fixed.
            if (_instance == null)
            {
                _mainThreadId = Thread.CurrentThread.ManagedThreadId;
                _instance = new GameObject("ComboSDK.TempDispatcher").AddComponent<TempDispatcher>();
                DontDestroyOnLoad(_instance.gameObject);
            }
        }

        public static void RunOnMainThread(Action action)
        {
            if (CurrentlyOnMainThread)
                action();
            else
                lock (_backlog)
                {
                    _backlog.Add(action);
                    _queued = true;
                }
        }

        void Update()
        {
            if (_queued)
            {
                lock (_backlog)
                {
                    // Swapping the lists under the lock lets the actions run outside it, so
                    // posting threads aren't blocked; the emptied old list becomes the next
                    // backlog.
                    var tmp = _actions;
                    _actions = _backlog;
                    _backlog = tmp;
                    _queued = false;
                }

                // An action that throws is logged and the loop moves on to the next one.
                foreach (var action in _actions)
                    try { action(); }
                    catch (Exception e) { Log.E(e); }

                _actions.Clear();
            }
        }
    }

}
