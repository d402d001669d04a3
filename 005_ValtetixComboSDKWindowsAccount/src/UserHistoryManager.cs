/*
 * Persists up to three recent users as a JSON list in UserPrefs, newest first. It also mirrors the
 * last list read into an in-memory list of UserHistoryVO for lookup by masked mobile or by
 * position. Every read through GetUserHistories rebuilds that in-memory list, so the lookup
 * methods reflect the most recent read rather than the most recent write.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Valtetix.ComboSDK.Windows.Account.Model.Net;
using Valtetix.ComboSDK.Windows.Account.Model.VO;
using Valtetix.ComboSDK.Windows.Account.Net.v1;
using _Core;

namespace Valtetix.ComboSDK.Windows.Account
{
    public class UserHistoryManager : _Core.Singleton<UserHistoryManager>
    {
        private const int MAX_USER_HISTORY_RECORDS = 3;

        private const string userPlayerPrefKey = "combosdk_galnonor_users";

        private const string autoLoginKey = "combosdk_galnonor_auto_login";

        private readonly List<UserHistoryVO> userHistories = new();

        /// <summary>
        ///     保存用户历史记录，将用户信息序列化为 JSON 并存储到 PlayerPrefs 中，保存最新的 3 条记录。
        /// </summary>
        /// <param name="user">要保存的用户对象。</param>
        public void SaveUserHistory(User user)
        {
            var userHistory = GetUserHistories();
            if (userHistory.Count == 0)
            {
                _Core.Storage.UserPrefs.SetString(
                    userPlayerPrefKey, JsonConvert.SerializeObject(new List<User> { user }));
                return;
            }

            // Example: with [A, B, C] stored, saving D gives [D, A, B, C], which is trimmed to [D,
            // A, B]. Saving B instead removes B and reinserts it at the front, giving [B, A, C]
            // with no trim. An empty or unreadable stored list is replaced by a list holding only
            // the new user.
            userHistory.RemoveAll(u => u.userId == user.userId);
            userHistory.Insert(0, user);
            if (userHistory.Count > MAX_USER_HISTORY_RECORDS)
            {
                userHistory.RemoveAt(userHistory.Count - 1);
            }

            _Core.Storage.UserPrefs.SetString(userPlayerPrefKey, JsonConvert.SerializeObject(userHistory));
        }

        /// <summary>
        ///     获取所有用户历史记录，从 PlayerPrefs 中读取并使用 Newtonsoft.Json 反序列化为 List<User> 对象。
        /// </summary>
        /// <returns>包含用户历史记录的列表，如果没有记录则返回空列表。</returns>
        public List<User> GetUserHistories()
        {
            // A missing key or a JsonException yields a fresh empty list and leaves the in-memory
            // list untouched. On success the deserialized list is both cached as view objects and
            // returned.
            if (_Core.Storage.UserPrefs.HasKey(userPlayerPrefKey))
            {
                var userHistory = _Core.Storage.UserPrefs.GetString(userPlayerPrefKey);
                _Core.Log.I("User Histories loaded");

                try
                {
                    var users = JsonConvert.DeserializeObject<List<User>>(userHistory);
                    SetUserHistories(users);
                    return users;
                }
                catch (JsonException e)
                {
                    _Core.Log.E("Error deserializing user data: " + e.Message);
                }
            }

            return new List<User>(); // 如果没有用户数据或反序列化失败，返回空列表
        }

        /// <summary>
        ///     删除用户历史记录，传入要删除的用户 ID。
        /// </summary>
        /// <param name="userId">要删除的用户 ID。</param>
        public void DeleteUserHistory(string userId)
        {
            // When nothing readable is stored, the key itself is removed, which also discards data
            // that failed to deserialize.
            var userHistory = GetUserHistories();
            if (userHistory.Count == 0)
            {
                _Core.Storage.UserPrefs.DeleteKey(userPlayerPrefKey);
                return;
            }

            userHistory.RemoveAll(u => u.userId == userId);
            _Core.Storage.UserPrefs.SetString(userPlayerPrefKey, JsonConvert.SerializeObject(userHistory));
        }

        /// <summary>
        /// Returns null when no cached entry matches; the cache holds the list from the latest
        /// GetUserHistories call.
        /// </summary>
        public UserHistoryVO FindUserHistory(string mobileMask)
        {
            return userHistories.Find(u => u.mobileMask == mobileMask);
        }

        /// <summary>
        /// Indexes the cached list directly, so an index outside it throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public UserHistoryVO FindUserHistory(int index)
        {
            return userHistories[index];
        }

        public void SetUserHistories(List<User> users)
        {
            userHistories.Clear();
            foreach (var user in users)
            {
                userHistories.Add(new UserHistoryVO
                {
                    userId = user.userId,
                    token = user.token,
                    mobileMask = user.mobile,
                });
            }
        }

        public void RemoveUserHistory(string userId)
        {
            userHistories.RemoveAll(user => user.userId == userId);
        }

        public List<UserHistoryVO> GetUsers()
        {
            return userHistories;
        }
    }
}
