// Stand-in for the Facebook SDK (Facebook.Unity), a sign-in service. Not Facebook: login signs in
// the account written in a JSON file (FACEBOOK_ACCOUNT names it, else Facebook/facebook_account.json
// beside the program) and is cancelled when there is none; the Graph API answers from that account.
// Answers come at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LitJson;
using UnityEngine;

namespace Facebook.Unity {
    public enum HttpMethod {
        GET
    }

    public interface ILoginResult {
        bool Cancelled { get; }
    }

    public interface IGraphResult {
        string Error { get; }
        string RawResult { get; }
        Texture Texture { get; }
    }

    public class AccessToken {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }
        public string TokenString { get; internal set; }
    }

    public static class FB {
        private class Friend {
            public string id;
            public string first_name;
        }

        private class Account {
            public string id;
            public string first_name;
            public string token;
            public List<Friend> friends;
        }

        private class Result : ILoginResult, IGraphResult {
            public bool Cancelled { get; set; }
            public string Error { get; set; }
            public string RawResult { get; set; }
            public Texture Texture { get; set; }
        }

        private static Account m_account;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(Action p_onInitComplete) {
            IsInitialized = true;
            p_onInitComplete();
        }

        public static void ActivateApp() {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> p_permissions, Action<ILoginResult> p_callback) {
            string path = Environment.GetEnvironmentVariable("FACEBOOK_ACCOUNT") ?? Path.Combine(AppContext.BaseDirectory, "Facebook", "facebook_account.json");
            m_account = File.Exists(path) ? JsonMapper.ToObject<Account>(File.ReadAllText(path)) : null;
            AccessToken.CurrentAccessToken = m_account == null ? null : new AccessToken { UserId = m_account.id, TokenString = m_account.token };
            p_callback(new Result { Cancelled = m_account == null });
        }

        public static void LogOut() {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// Answers "/me?fields=..." with the account and its friends (friends.limit(N) caps them),
        /// and "/{id}/picture" with a blank placeholder texture named by the id.
        /// </summary>
        public static void API(string p_query, HttpMethod p_method, Action<IGraphResult> p_callback) {
            Result result = new Result();
            Match picture = Regex.Match(p_query, @"^/(\w+)/picture");
            Match limit = Regex.Match(p_query, @"friends\.limit\((\d+)\)");
            if (!IsLoggedIn) {
                result.Error = "Not logged in";
            } else if (p_query.StartsWith("/me?")) {
                List<Friend> friends = m_account.friends.Take(limit.Success ? int.Parse(limit.Groups[1].Value) : int.MaxValue).ToList();
                result.RawResult = JsonMapper.ToJson(new { id = m_account.id, first_name = m_account.first_name, friends = new { data = friends } });
            } else if (picture.Success) {
                result.Texture = new Texture { name = picture.Groups[1].Value };
            } else {
                result.Error = "Unsupported query: " + p_query;
            }
            p_callback(result);
        }
    }
}
