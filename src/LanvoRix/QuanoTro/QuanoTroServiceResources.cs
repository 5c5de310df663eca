/*
 * Defines the data the account-service layer persists and parses: access tokens with scope and
 * expiry, leaderboards of scored entries, and account details from a creation response.
 * AccessToken, Leaderboard and LeaderboardEntry implement IStorable, turning themselves into
 * string-keyed dictionaries for SUISS storage and back. A Leaderboard sorts its entries with a
 * comparison the caller supplies, renumbers ranks from its first rank after every sort, and trims
 * itself toward a set size. PlayerNameData is built from JSON through JSONParse, with defaults for
 * missing fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;
using SUISS.Storage;

namespace LanvoRix.QuanoTro {
    public class AccessToken : IStorable {
        const string ScopeKey = "scope";
        const string TokenKey = "token";
        const string ExpiresKey = "expires";

        /// <summary>
        /// An empty token expires at DateTime.MinValue, so hasExpired is true and the controller
        /// treats it as having no token.
        /// </summary>
        public AccessToken () {
            Token = string.Empty;
            Scope = string.Empty;
            Expires = DateTime.MinValue;
        }

        public AccessToken (string token, string scope, DateTime expires) {
            Token = token;
            Scope = scope;
            Expires = expires;
        }

        void IStorable.FromStorage (IDictionary<string, object> dict) {
            if (dict.ContainsKey(ScopeKey)) {
                Scope = (string) dict[ScopeKey];
            }
            if (dict.ContainsKey(TokenKey)) {
                Token = (string) dict[TokenKey];
            }
            if (dict.ContainsKey(ExpiresKey)) {
                // Expires is stored as a tick count (a long) and rebuilt from it here; ToStorage
                // writes Ticks to match.
                Expires = new DateTime((long) dict[ExpiresKey]);
            }
        }

        IDictionary<string, object> IStorable.ToStorage () {
            var dictionary = new Dictionary<string, object>();
            dictionary[ScopeKey] = Scope;
            dictionary[TokenKey] = Token;
            dictionary[ExpiresKey] = Expires.Ticks;
            return dictionary;
        }

        public string Scope { get; private set; }

        public DateTime Expires { get; private set; }

        public string Token { get; private set; }

        //If the token expires in 30 seconds we can just count it as out of date
        public bool hasExpired {
            // For example, a token whose Expires lies 20 seconds after DateTime.UtcNow already
            // reads as expired, while one 40 seconds ahead does not.
            get { return Expires <= DateTime.UtcNow.AddSeconds(30); }
        }
    }

    public class Leaderboard : IStorable {
        [Obsolete("Not used anymore, But needed to not crash stroage.", true)]
        class StorableRecords : StorableList<ScoreRecord> { }

        [Obsolete("Not used anymore, But needed to not crash stroage.", true)]
        class Users { } // Must be present to not crash on legacy storage.

        /// <summary>
        /// A typed list, so storage can save and restore the entries as one storable object.
        /// </summary>
        class Entries : StorableList<LeaderboardEntry> { }

        const string RecordsKey = "entries";
        const string FirstRankKey = "firstRank";
        const string SizeKey = "size";

        private System.Comparison<LeaderboardEntry> sort;

        Entries _records = new Entries();
        /// <summary>
        /// Rank given to the first entry; a default board starts at rank 1 and holds at most 20
        /// entries.
        /// </summary>
        int _firstRank = 1;
        int _size = 20;

        public Leaderboard () { }

        public Leaderboard (int size, int startsAt) {
            _size = size;
            _firstRank = startsAt;
            _records = new Entries();
        }

        /// <summary>
        /// Ranks follow the order of the given list, because no sort runs here.
        /// </summary>
        public Leaderboard (int size, int startsAt, List<LeaderboardEntry> records) {
            _size = size;
            _firstRank = startsAt;
            _records = new Entries();
            _records.AddRange(records);
            setRanks();
        }

        /// <summary>
        /// Entries do not store Rank, so after a load every rank stays 0 until the next sort
        /// renumbers the board.
        /// </summary>
        void IStorable.FromStorage (IDictionary<string, object> dict) {
            if (dict.ContainsKey(RecordsKey)) {
                _records = (Entries) dict[RecordsKey];
            } else {
                _records = new Entries();
            }
            if (dict.ContainsKey(FirstRankKey)) {
                _firstRank = (int) dict[FirstRankKey];
            }
            if (dict.ContainsKey(SizeKey)) {
                _size = (int) dict[SizeKey];
            }
        }

        IDictionary<string, object> IStorable.ToStorage () {
            var dic = new Dictionary<string, object>();
            dic[RecordsKey] = _records;
            dic[FirstRankKey] = _firstRank;
            dic[SizeKey] = _size;
            return dic;
        }

        /// <summary>
        /// Returns the live list, so changes a caller makes skip sorting and ranking.
        /// </summary>
        public List<LeaderboardEntry> Records {
            get { return _records; }
        }

        public int FirstRank {
            get { return _firstRank; }
        }

        public Leaderboard ReOrder (System.Comparison<LeaderboardEntry> sort) {
            sortLeaderboard(sort);
            return this;
        }

        /// <summary>
        /// Returns list position plus FirstRank; for an entry not on the board FindIndex gives -1,
        /// so with FirstRank 1 the result is 0.
        /// </summary>
        public int GetRank (LeaderboardEntry entry) {
            return _records.FindIndex(u => u.Sagid.Equals(entry.Sagid)) + FirstRank;
        }

        public void UpdateRecord (string sagid, string username, int primaryScore, int secondaryScore,
             int tertiaryScore,
             int quaternaryScore,
            System.Comparison<LeaderboardEntry> sort) {
            LeaderboardEntry entry;
            // Matches by Sagid: an existing entry is updated in place, and otherwise a new one is
            // appended before sorting.
            if (_records.Exists(u => u.Sagid.Equals(sagid))) {
                entry = _records.Find(u => u.Sagid.Equals(sagid));
            } else {
                entry = new LeaderboardEntry();
                entry.Sagid = sagid;
                _records.Add(entry);
            }

            entry.Username = username;
            entry.PrimaryScore = primaryScore;
            entry.SecondaryScore = secondaryScore;
            entry.TertiaryScore = tertiaryScore;
            entry.QuaternaryScore = quaternaryScore;

            sortLeaderboard(sort);
            // Removes only the last entry after sorting, so on a full 20-entry board a new entry
            // that sorts last is the one dropped; one removal is enough because each call adds at
            // most one entry.
            if (_size < _records.Count)
                _records.RemoveAt(_records.Count - 1);
        }

        public void ShrinkBoardAround (string sagid, int paddingSize, System.Comparison<LeaderboardEntry> sort) {
            sortLeaderboard(sort);

            var index = _records.FindIndex(u => u.Sagid.Equals(sagid));
            if (index != -1) {
                // Keeps up to paddingSize entries on each side of the target: with 50 entries,
                // index 20 and padding 5, start is 15 and end is 26, giving 11 entries; at index
                // 3, start clamps to 0 and end is 9.
                var start = Math.Min(_records.Count, Math.Max(0, index - paddingSize));
                var end = Math.Min(_records.Count, index + paddingSize + 1);
                var range = _records.GetRange(start, end - start);
                _records = new Entries();
                _records.AddRange(range);
            }
            if (_records.Count > 0) {
                // The sort above already set the ranks, so the first kept entry's rank becomes the
                // new first rank (16 in the index-20 case); if the sagid is absent, the board is
                // only sorted.
                _firstRank = _records[0].Rank;
            }
        }

        void sortLeaderboard (System.Comparison<LeaderboardEntry> sort) {
            _records.Sort(sort);
            setRanks();
        }

        /// <summary>
        /// Numbers the entries consecutively from _firstRank in list order.
        /// </summary>
        void setRanks () {
            int rank = _firstRank;
            foreach (var entry in _records) {
                entry.Rank = rank++;
            }
        }
    }

// Data-storage module to save and load leaderboard information
    public class LeaderboardEntry : IStorable {
        const string UsernameKey = "Username";
        const string PrimaryScoreKey = "PrimaryScore";
        const string SecondaryScoreKey = "SecondaryScore";
        const string TertiaryScoreKey = "TertiaryScore";
        const string QuaternaryScoreKey = "QuaternaryScore";
        const string SagidKey = "SagId";

        public string Username {
            get;
            set;
        }
        public string Sagid {
            get;
            set;
        }
        public int PrimaryScore {
            get;
            set;
        }
        public int SecondaryScore {
            get;
            set;
        }
        public int TertiaryScore {
            get;
            set;
        }
        public int QuaternaryScore {
            get;
            set;
        }
        public int Rank {
            get;
            set;
        }

        public LeaderboardEntry () {
        }

        public LeaderboardEntry (string sagid, string username, int primaryScore, int secondaryScore, int tertiaryScore, int quaternaryScore) {
            Sagid = sagid;
            Username = username;
            PrimaryScore = primaryScore;
            SecondaryScore = secondaryScore;
            TertiaryScore = tertiaryScore;
            QuaternaryScore = quaternaryScore;
        }

        void IStorable.FromStorage (IDictionary<string, object> dict) {
            if (dict.ContainsKey(UsernameKey)) {
                Username = (string) dict[UsernameKey];
            }
            if (dict.ContainsKey(PrimaryScoreKey)) {
                PrimaryScore = (int) dict[PrimaryScoreKey];
            }
            if (dict.ContainsKey(SecondaryScoreKey)) {
                SecondaryScore = (int) dict[SecondaryScoreKey];
            }
            if (dict.ContainsKey(TertiaryScoreKey)) {
                TertiaryScore = (int) dict[TertiaryScoreKey];
            }
            if (dict.ContainsKey(QuaternaryScoreKey)) {
                QuaternaryScore = (int) dict[QuaternaryScoreKey];
            }
            if (dict.ContainsKey(SagidKey)) {
                Sagid = (string) dict[SagidKey];
            }
        }

        IDictionary<string, object> IStorable.ToStorage () {
            var dict = new Dictionary<string, object>();
            dict[UsernameKey] = Username;
            dict[PrimaryScoreKey] = PrimaryScore;
            dict[SecondaryScoreKey] = SecondaryScore;
            dict[TertiaryScoreKey] = TertiaryScore;
            dict[QuaternaryScoreKey] = QuaternaryScore;
            dict[SagidKey] = Sagid;
            return dict;
        }

        /// <summary>
        /// Copies all seven properties into a new entry, Rank included, although ToStorage does not
        /// save Rank.
        /// </summary>
        public LeaderboardEntry Copy () {
            return new LeaderboardEntry {Username = Username, Sagid = Sagid, PrimaryScore = PrimaryScore, SecondaryScore = SecondaryScore, TertiaryScore = TertiaryScore, QuaternaryScore = QuaternaryScore, Rank = Rank};
        }
    }

    public class PlayerNameData {
        public string Email {
            get;
            set;
        }

        public string Username {
            get;
            set;
        }

        public string Sauid {
            get;
            set;
        }

        public bool AweberSubscription {
            get;
            set;
        }

        public string Role {
            get;
            set;
        }

        /// <summary>
        /// Missing or mistyped fields fall back to empty strings, false and role "player", and a
        /// non-object value yields null.
        /// </summary>
        public static PlayerNameData fromJson (JSONValue json) {
            if (json.Type == JSONValueType.Object) {
                JSONObject obj = json.Obj;
                return new PlayerNameData {
                    Sauid = JSONParse.StringField(obj, "sauId", string.Empty),
                    Username = JSONParse.StringField(obj, "username", string.Empty),
                    Email = JSONParse.StringField(obj, "email", string.Empty),
                    AweberSubscription = JSONParse.BoolField(obj, "aweberSubscription", false),
                    Role = JSONParse.StringField(obj, "role", "player"),
                };
            } else {
                return null;
            }
        }
    }
}
