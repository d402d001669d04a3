/*
 * Keeps one countdown per string key in a static map. GetInstance with a time creates the entry or
 * re-arms the existing one with the new count, and GetInstance with only a key returns null for an
 * unknown key. Start runs a System.Timers.Timer that ticks once per second, and each tick
 * subtracts one from the count. When the count reaches zero or below, the timer stops and the
 * finished callbacks are passed to TempDispatcher.RunOnMainThread instead of being called on the
 * timer's thread.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using _Core;
using UnityEngine;


namespace _Combo
{
   public class CountdownTimer
   {
      private event Action OnCountdownFinished;

      private static Dictionary<string, CountdownTimer> timerMap = new Dictionary<string, CountdownTimer>();

      /// <summary>
      /// Static and shared by every instance, so a key already subscribed on one timer is refused
      /// on all others.
      /// </summary>
      private static List<string> subscriptionList = new List<string>();

      private Timer timer;
      private float countdownTime;
      
      public static CountdownTimer GetInstance(string key, float timeInSeconds)
      {
         if (timerMap.ContainsKey(key))
         {
            CountdownTimer instance = timerMap[key];
            // Reset restarts only a running timer; a stopped one just takes the new count and
            // still needs Start.
            instance.Reset(timeInSeconds);
            return instance;
         }
         else
         {
            CountdownTimer instance = new CountdownTimer(timeInSeconds);
            timerMap[key] = instance;
            return instance;
         }
         
      }
      
      public static CountdownTimer GetInstance(string key)
      {
         if (timerMap.ContainsKey(key))
         {
            return timerMap[key];
         }

         return null;

      }

      private CountdownTimer(float timeInSeconds)
      {
         countdownTime = timeInSeconds;
         // countdownTime counts ticks, so a fractional time rounds up: 2.5 goes to 1.5, then 0.5,
         // then -0.5, and finishes on the third tick.
         timer = new Timer(1000); // 设置计时器，每 1000 毫秒（1 秒）触发一次
         timer.Elapsed += OnTimerElapsed;
         
      }

      public void SubscribeOnCountdownFinished(string key, Action action)
      {
         if (subscriptionList.Contains(key))
         {
            return;
         }
         subscriptionList.Add(key);
         OnCountdownFinished += action;
      }

      public void UnsubscribeOnCountdown(string key, Action action)
      {
         if (subscriptionList.Contains(key))
         {
            subscriptionList.Remove(key);
            // Removal needs the same delegate instance that was added; the key alone only clears
            // the list entry.
            OnCountdownFinished -= action;
         }
         
      }

      private void Reset(float timeInSeconds)
      {
         countdownTime = timeInSeconds;
         if (timer.Enabled)
         {
            timer.Stop();
            timer.Start();
         }
      }

      public void Start()
      {
         timer.Start();
         TempDispatcher.Initialize();
      }

      private void OnTimerElapsed(object sender, ElapsedEventArgs e)
      {
         countdownTime -= 1;
         if (countdownTime <= 0)
         {
            timer.Stop();
            TempDispatcher.RunOnMainThread(() =>
            {
               OnCountdownFinished?.Invoke();
            });
         }
      }
   }
}
