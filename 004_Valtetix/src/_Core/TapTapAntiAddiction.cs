/*
 * Calls the TapTap anti-addiction SDK through reflection. The UI kit and config types are looked
 * up once, when the class is first used. Each method first checks for the UI kit type; if it is
 * missing, the method logs a warning and returns without acting, and GetAgeRange returns -1.
 * Methods are found by name, Init and StartupWithTapTap also by exact parameter types, so a
 * changed SDK signature makes the call skip with a log line.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace _Core
{
    static class TapTapAntiAddiction
    {
        public static System.Type tapAntiAddictionType = Assembly.Load("TapTap.AntiAddiction")
            .GetType("TapTap.AntiAddiction.AntiAddictionUIKit");
        public static System.Type tapAntiAddictionConfigType = Assembly.Load("TapTap.AntiAddiction")
             .GetType("TapTap.AntiAddiction.Model.AntiAddictionConfig");
        public static void Init(string clientID, bool showSwitchAccount, bool useAgeRange)
        {
            if (tapAntiAddictionType == null)
            {
                Log.W("Failed to get type AntiAddictionUIKit");
                return;
            }
            // The method is looked up with the config type as its only parameter; if it is not
            // found, nothing is logged and the SDK stays uninitialized.
            MethodInfo method = tapAntiAddictionType.GetMethod("Init", BindingFlags.Public | BindingFlags.Static, null, new Type[] { tapAntiAddictionConfigType }, null);
            if (method != null)
            {
                // A config instance is created with its parameterless constructor and filled by
                // public field name, and the SDK call is made only if all three fields exist. The
                // gameId field receives the client ID passed in.
                object parameters = Activator.CreateInstance(tapAntiAddictionConfigType);
                if (parameters != null)
                {
                    FieldInfo gameIdField = tapAntiAddictionConfigType.GetField("gameId");
                    FieldInfo showSwitchAccountField = tapAntiAddictionConfigType.GetField("showSwitchAccount");
                    FieldInfo useAgeRangeField = tapAntiAddictionConfigType.GetField("useAgeRange");

                    if (gameIdField != null && showSwitchAccountField != null && useAgeRangeField != null)
                    {
                        gameIdField.SetValue(parameters, clientID);
                        showSwitchAccountField.SetValue(parameters, showSwitchAccount);
                        useAgeRangeField.SetValue(parameters, useAgeRange);

                        method.Invoke(null, new object[] { parameters });
                        Console.WriteLine("Method Init invoked successfully.");
                    }
                    else
                    {
                        Console.WriteLine("Failed to get properties of AntiAddictionConfig");
                    }
                }
            }
        }

        /// <summary>
        /// When called from TapTapManager, userIdentifier is the profile's unionid.
        /// </summary>
        public static void StartupWithTapTap(string userIdentifier)
        {
            if (tapAntiAddictionType == null)
            {
                Log.W("Failed to get type AntiAddictionUIKit");
                return;
            }
            MethodInfo method = tapAntiAddictionType.GetMethod("StartupWithTapTap", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(String) }, null);
            if (method != null)
            {
                method.Invoke(null, new object[] { userIdentifier });
            }
            else
            {
                Log.W("Failed to get method Init");
            }
        }

        /// <summary>
        /// The delegate is passed unchanged, so the SDK's callback parameter must accept an
        /// Action&lt;int, String&gt;; otherwise MethodInfo.Invoke throws an ArgumentException.
        /// </summary>
        public static void SetAntiAddictionCallback(Action<int, String> callback)
        {
            if (tapAntiAddictionType == null)
            {
                Log.W("Failed to get type AntiAddictionUIKit");
                return;
            }
            
            MethodInfo method = tapAntiAddictionType.GetMethod("SetAntiAddictionCallback", BindingFlags.Public | BindingFlags.Static);

            if (method != null)
            {
                method.Invoke(null, new object[] { callback });
                Console.WriteLine("Callback 设置成功");
            }
            else
            {
                Console.WriteLine("SetAntiAddictionCallback 方法未找到");
            }
        }

        /// <summary>
        /// -1 stands for both a missing type and a missing property. The value is unboxed straight
        /// to int, so the property must be of type int.
        /// </summary>
        public static int GetAgeRange()
        {
            if (tapAntiAddictionType == null)
            {
                Log.W("Failed to get type AntiAddictionUIKit");
                return -1;
            }

            PropertyInfo property = tapAntiAddictionType.GetProperty("AgeRange", BindingFlags.Public | BindingFlags.Static);
            
            if (property != null)
            {
                return (int)property.GetValue(null);
            }
            else
            {
                Console.WriteLine("AgeRange 字段未找到");
                return -1;
            }
        }

        public static void Exit()
        {
            if (tapAntiAddictionType == null)
            {
                Log.W("Failed to get type AntiAddictionUIKit");
                return;
            }
            MethodInfo method = tapAntiAddictionType.GetMethod("Exit", BindingFlags.Public | BindingFlags.Static);
            if (method != null)
            {
                method.Invoke(null, null);
            }
            else
            {
                Log.W("Failed to get method Init");
            }
        }

    }
}
