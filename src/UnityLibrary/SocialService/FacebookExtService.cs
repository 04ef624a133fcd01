/*
 * Wraps the Facebook Unity SDK in a social service that loads user profiles, friends and the app
 * leaderboard, sends app requests, posts scores, shares pictures and likes objects. Each public
 * call checks the login state, starts one or more Graph API or dialog requests, and returns
 * whether it started them. Results reach the caller later through an onFinish callback sent via
 * EventSender. Loading invitable friends fills the inviteTokens map, which InviteFriends later
 * depends on, and successful invitations collect in invitedFriends. Publishing calls first ask for
 * publish permission when it is missing, then reload the profile so UpdatePermissions refreshes
 * the permission flags, and only then continue.
 */
using Boomlagoon.JSON;
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Serialization;

namespace UnityLibrary.SocialService
{
    /// <summary>
    /// Adds friend, leaderboard, invitation, score and sharing requests to the Facebook service it
    /// extends. Login state, the current user's id, name and icon, profile reloading and picture
    /// URL helpers are inherited members used here without being declared.
    /// </summary>
    public class FacebookExtService : FacebookBaseService, ISocialService, ISocialBaseService
    {
        #region Variables
        /// <summary>
        /// Width and height, in pixels, of the picture requested for a leaderboard user who arrives
        /// without an icon URL.
        /// </summary>
        protected const int FriendImageSize = 50;
        /// <summary>
        /// Largest number of ids or invite tokens put into one request. Longer lists are split into
        /// consecutive batches of this size by the recursive loaders.
        /// </summary>
        protected const int MaxRequestIdCount = 50;
        #endregion

        #region Constructions
        /// <summary>
        /// The value is used only when sharing an uploaded texture. When non-empty, it replaces the
        /// host part of the uploaded photo's URL before the feed post (see ShareTexture).
        /// </summary>
        public FacebookExtService(string sharePictureDomen)
        {
            this.sharePictureDomen = sharePictureDomen;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Live view of the friends whose app request succeeded. They are stored by user id, so
        /// each friend appears once however often they were invited.
        /// </summary>
        public IEnumerable<ISocialUser> InvitedFriends
        {
            get { return this.invitedFriends.Values; }
        }

        /// <summary>
        /// The three permission flags stay false until UpdatePermissions runs, and each refresh
        /// overwrites all of them from the latest profile response.
        /// </summary>
        public bool AreFrindsPermitted
        {
            get { return this.areFrindsPermitted; }
        }

        public bool IsSharingPermitted
        {
            get { return this.isSharingPermitted; }
        }

        public bool IsProfilePermitted
        {
            get { return this.isProfilePermitted; }
        }

        #endregion

        #region FacebookBaseService Implementation
        /// <summary>
        /// Returns false and sends null to onFinish when not logged in or when the id list is null
        /// or empty. Otherwise it starts the batched load and returns true before any result
        /// arrives.
        /// </summary>
        public bool GetUsers(IEnumerable<string> usersIdList, int maxCount, Action<IEnumerable<ISocialUser>> onFinish)
        {
            if (!this.IsLoggedIn || usersIdList == null || !usersIdList.Any())
            {
                EventSender.SendEvent(onFinish, null);
                return false;
            }
            var loadedUsers = new List<ISocialUser>();
            // The accumulator starts empty. The recursion hands a new, longer list to each next
            // batch, then passes the final list, or null on the first failed batch, to this
            // callback.
            this.RecurciveLoadUsers(loadedUsers, usersIdList, maxCount, (users) =>
            {
                EventSender.SendEvent(onFinish, users);
            });
            return true;
        }
        
        /// <summary>
        /// Loads one batch of up to MaxRequestIdCount ids, then recurses on the ids not yet
        /// requested, carrying the users loaded so far. Example: 120 ids give batches of 50, 50 and
        /// 20, and the third callback sends all loaded users. Any failed batch ends the chain with
        /// null, discarding users from earlier batches. Login is rechecked on every batch because
        /// each one runs inside the previous request's callback.
        /// </summary>
        private  void RecurciveLoadUsers(List<ISocialUser> loadedUsers, IEnumerable<string> usersIdList, int maxCount, Action<IEnumerable<ISocialUser>> onFinish)
        {
            if (!this.IsLoggedIn)
            {
                EventSender.SendEvent(onFinish, null);
                return;
            }
            // ToList fixes the batch, so the same ids are used for the query, for parsing the
            // response and for Except below.
            var idList = usersIdList.Take(MaxRequestIdCount).ToList();
            var ids = string.Join(",", idList.ToArray());
            // The ids fill the ids parameter, e.g.
            // "?ids=1,2,3&fields=id,name,picture.fields(url)", and a positive maxCount appends
            // "&limit=N".
            var query = string.Format(UsersQueryTemlate, ids);
            if (maxCount > 0)
            {
                query += string.Format(LimitTemplate, maxCount);
            }
            if (DebugManager.IsDebugMode)
            {
                Debug.LogFormat("FacebookPlatform started loading {0} users '{1}' profiles...",
                    idList.Count(), EventSender.NormalizeMessage(ids));
            }
            FB.API(query, HttpMethod.GET, (result) =>
            {
                // UsersCallback gets null for its callback, so here it only parses and returns the
                // users. It returns null only when the response carries an error.
                var users = this.UsersCallback(idList, null, result);
                if (users != null)
                {
                    var processdUsers = new List<ISocialUser>();
                    processdUsers.AddRange(loadedUsers);
                    processdUsers.AddRange(users);
                    // The remaining ids are the whole list minus this batch. Except also drops
                    // repeated ids, so an id listed twice is requested once. When the list is no
                    // longer than the batch, nothing is left.
                    var nextUsersIdList = usersIdList.Count() > idList.Count() ? usersIdList.Except(idList).ToList() : null;
                    if (nextUsersIdList != null && nextUsersIdList.Any())
                    {
                        this.RecurciveLoadUsers(processdUsers, nextUsersIdList, maxCount, onFinish);
                    }
                    else
                    {
                        // When no ids remain, the list accumulated over all batches is delivered.
                        EventSender.SendEvent(onFinish, processdUsers);
                    }
                }
                else
                {
                    EventSender.SendEvent(onFinish, null);
                }
            });
        }
        
        private void LoadUsers(IEnumerable<string> usersIdList, int index, int count, int maxCount, Action<IEnumerable<ISocialUser>> onFinish)
        {
            if (!this.IsLoggedIn)
            {
                EventSender.SendEvent(onFinish, null);
                return;
            }
            var idList = usersIdList.Skip(index).Take(count).ToList();
            var ids = string.Join(",", idList.ToArray());
            var query = string.Format(UsersQueryTemlate, ids);
            if (maxCount > 0)
            {
                query += string.Format(LimitTemplate, maxCount);
            }
            if (DebugManager.IsDebugMode)
            {
                Debug.LogFormat("FacebookPlatform started loading {0} users '{1}' profiles...",
                    idList.Count(), EventSender.NormalizeMessage(ids));
            }
            FB.API(query, HttpMethod.GET, (result) =>
            {
                EventSender.SendEvent(onFinish, this.UsersCallback(idList, null, result));
            });
        }


        /// <summary>
        /// Loads either friends who use the app, with their scores, or invitable friends who don't.
        /// Returns false and sends null when not logged in, otherwise true once the request is
        /// sent. A maxCount above zero adds a limit to the query.
        /// </summary>
        public bool GetFriends(bool withInstalledApp, int maxCount, Action<IEnumerable<ISocialUser>> onFinish)
        {
            if (!this.IsLoggedIn)
            {
                EventSender.SendEvent(onFinish, null);
                return false;
            }
            var query = withInstalledApp ? FriendsWithAppQuery : FriendsWithoutAppQuery;
            if (maxCount > 0)
            {
                query += string.Format(LimitTemplate, maxCount);
            }
            if (DebugManager.IsDebugMode)
            {
                Debug.LogFormat("FacebookPlatform started loading user friends {0}...",
                    withInstalledApp ? "with installed app" : "without installed app");
            }
            FB.API(query, HttpMethod.GET, (result) =>
            {
                // FriendsCallback parses the response and, for invitable friends, records invite
                // tokens.
                this.FriendsCallback(withInstalledApp, onFinish, result);
            });
            return true;
        }

        /// <summary>
        /// Requests the app's score list, with each entry's user and score; a positive maxCount
        /// limits the number of entries. Returns false and sends null when not logged in.
        /// </summary>
        public bool GetLeaders(int maxCount, Action<IEnumerable<ISocialUser>> onFinish)
        {
            if (!this.IsLoggedIn)
            {
                EventSender.SendEvent(onFinish, null);
                return false;
            }
            var query = (maxCount > 0) ? (LeadersQuery + string.Format(LimitTemplate, maxCount)) : LeadersQuery;
            FB.API(query, HttpMethod.GET, (result) =>
            {
                this.LeadersCallback(onFinish, result);
            });
            return true;
        }


        /// <summary>
        /// Sends app requests to those of the given friends that have an invite token. Tokens exist
        /// only for users returned by GetFriends with withInstalledApp set to false. Returns false
        /// and sends null when not logged in, when friends is null, or when none of them has a
        /// token.
        /// </summary>
        public bool InviteFriends(IEnumerable<ISocialUser> friends, Action<IEnumerable<ISocialUser>> onFinish)
        {
            if (!this.IsLoggedIn || friends == null)
            {
                EventSender.SendEvent(onFinish, null);
                return false;
            }
            
            // Matching is by UserId, so only the ids FriendsCallback generated for invitable
            // friends find a token.
            var users = friends.Where(u => this.inviteTokens.ContainsKey(u.UserId)).ToList();
            if (users == null || !users.Any())
            {
                Debug.LogWarning("FacebookPlatform failed to invite friends due to error no any friend with invite token");
                EventSender.SendEvent(onFinish, null);
                return false;
            }
            var invitedUsers = new List<ISocialUser>();
            this.RecurciveInviteFriends(invitedUsers, users, false, (ul) =>
            {
                // The caller receives the list from the recursion, which is null when a batch
                // failed.
                EventSender.SendEvent(onFinish, ul);
            });
            return true;
        }

        /// <summary>
        /// Sends one app request for up to MaxRequestIdCount friends, then recurses on the rest.
        /// The invited flag carries across batches whether any friend was newly added to
        /// invitedFriends, so the change is emitted once, at the end. invitedUsers holds the
        /// friends of earlier successful batches, and a failed batch sends null, dropping them.
        /// </summary>
        private void RecurciveInviteFriends(List<ISocialUser> invitedUsers, IEnumerable<ISocialUser> friends, bool invited, Action<IEnumerable<ISocialUser>> onFinish)
        {
            if (!this.IsLoggedIn)
            {
                EventSender.SendEvent(onFinish, null);
                return;
            }
            var friendsToInvite = friends.Take(MaxRequestIdCount).ToList();
            // Recipients are the stored invite tokens, not the generated user ids. The lookup
            // cannot miss, because InviteFriends kept only friends that have a token.
            var tokens = friendsToInvite.Select(user => this.inviteTokens[user.UserId]).ToArray();
            var t = string.Join(",", tokens.ToArray());
            if (DebugManager.IsDebugMode)
            {
                Debug.LogFormat("FacebookPlatform started inviting {0} friends '{1}' profiles...", friendsToInvite.Count, EventSender.NormalizeMessage(t));
            }
            // A batch counts as sent only when the raw result holds a non-empty "request" value;
            // an SDK error or any other response sends null.
            FB.AppRequest("Come to play 'BelnoRix'!", tokens, filters: null, excludeIds: null, maxRecipients: null,
                data: String.Empty, title: "Play 'BelnoRix' with me!", callback: (result) =>
                {
                    if (result.Error != null)
                    {
                        Debug.LogWarning(string.Format("FacebookPlatform failed to invite friends due to error: '{0}' - '{1}'", result.Error, result.RawResult));
                        EventSender.SendEvent(onFinish, null);
                        return;
                    }
                    var properties = JsonSerializer.GetProperties(result.RawResult);
                    if (properties.ContainsKey("request"))
                    {
                        var url = properties.GetString("request");
                        if (!string.IsNullOrEmpty(url))
                        {
                            if (DebugManager.IsDebugMode)
                            {
                                Debug.Log(string.Format("FacebookPlatform invited user friends: (request='{0}') with '{1}' response", url, 
                                    EventSender.NormalizeMessage(result.RawResult)));
                            }
                            // Friends already in invitedFriends keep their first entry and do not
                            // set invited, so re-inviting the same friends emits no change.
                            foreach (var friend in friendsToInvite)
                            {
                                if (!this.invitedFriends.ContainsKey(friend.UserId))
                                {
                                    this.invitedFriends.Add(friend.UserId, friend);
                                    invited = true;
                                }
                            }
                            var processedFriends = new List<ISocialUser>();
                            processedFriends.AddRange(invitedUsers);
                            processedFriends.AddRange(friendsToInvite);
                            // Same splitting as the user loader: 70 friends give a batch of 50 and
                            // then one of 20.
                            var nextFriends = friends.Count() > friendsToInvite.Count() ? friends.Except(friendsToInvite).ToList() : null;
                            if (nextFriends != null && nextFriends.Any())
                            {
                                this.RecurciveInviteFriends(processedFriends, nextFriends, invited, onFinish);
                            }
                            else
                            {
                                // EmitChanged is called before onFinish, and only when at least
                                // one friend was newly recorded in some batch of this chain.
                                if (invited)
                                {
                                    this.EmitChanged();
                                }
                                EventSender.SendEvent(onFinish, processedFriends);
                            }
                            return;
                        }
                    }
                    // Reaching this point means the response had no usable "request" value. The
                    // warning uses the response's error_message when present, otherwise the raw
                    // response.
                    if (properties.ContainsKey("error_message"))
                    {
                        var message = properties.GetString("error_message");
                        if (!string.IsNullOrEmpty(message))
                        {
                            Debug.LogWarning(string.Format("FacebookPlatform failed to invite friends due to error: '{0}'", message));
                        }
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("FacebookPlatform failed to invite friends due to: '{0}'", result.RawResult));
                    }
                    EventSender.SendEvent(onFinish, null);
                });
        }

        /// <summary>
        /// Posts every entry of scores as a form field to the current user's scores. Returns false
        /// and sends false when not logged in or when scores is null or empty. The log lines list
        /// entries as 'key'=value, e.g. 'score'=120.
        /// </summary>
        public bool ShareScores(Dictionary<string, string> scores, Action<bool> onFinish)
        {
            if (!this.IsLoggedIn || scores == null || !scores.Any())
            {
                EventSender.SendEvent(onFinish, false);
                return false;
            }
            var statistics = scores.Select(score => string.Format("'{0}'={1}", score.Key, score.Value)).ToList();
            Debug.LogFormat("FacebookPlatform started updating scores: {0}...", string.Join(", ", statistics.ToArray()));
            
            // On success onFinish reports true; the error path reports false.
            FB.API(ScoresQuery, HttpMethod.POST, (result) =>
            {
                if (result.Error != null)
                {
                    Debug.LogWarning(string.Format("FacebookPlatform failed to update scores due to error: '{0}' - '{1}'", result.Error, result.RawResult));
                    EventSender.SendEvent(onFinish, false);
                    return;
                }
                Debug.LogFormat("FacebookPlatform updated scores to: {0}", string.Join(", ", statistics.ToArray()));
                EventSender.SendEvent(onFinish, true);
            }, scores);
            return true;
        }
        #endregion

        #region Base
        /// <summary>
        /// Returns null for a null object or when the inherited profile parser rejects it. Parsed
        /// users carry no scores and no invite token.
        /// </summary>
        private SocialUser ParseProfile(JSONObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            string userId;
            string name;
            string iconUrl;
            if (this.ParseProfile(obj, out userId, out name, out iconUrl))
            {
                return new SocialUser(userId, name, iconUrl, null, null);
            }
            return null;
        }

        /// <summary>
        /// Profile reloads done by the inherited code route through here, so any refreshed profile
        /// response resets the permission flags.
        /// </summary>
        protected override void UpdateProfile(IResult result, JSONObject properties)
        {
            this.UpdatePermissions(result, properties);
        }

        /// <summary>
        /// Reads the "data" array of the "permissions" object, whose entries have "permission" and
        /// "status" strings. A permission counts only when its status is exactly "granted";
        /// permissions missing from the response leave their flag false, and unknown names are
        /// ignored. Example: publish_actions with status "declined" sets isSharingPermitted to
        /// false.
        /// </summary>
        protected void UpdatePermissions(IResult result, JSONObject properties)
        {
            var isFriendsPermitted = false;
            var isPublishingPermitted = false;
            var isProfilePermitted = false;
            // A null properties object, or a response without permissions, still runs the rest of
            // the method and clears all three flags.
            var permissions = (properties != null) ? properties.GetObject("permissions") : null;
            if (permissions != null)
            {
                var permissinsData = permissions.GetArray("data");
                foreach (var permission in permissinsData)
                {
                    if (permission == null || permission.Obj == null)
                    {
                        continue;
                    }
                    var permissionInfoData = permission.Obj;
                    if (permissionInfoData != null)
                    {
                        var permissionName = permissionInfoData.GetString("permission");
                        if (permissionName != null)
                        {
                            var permissionStatus = permissionInfoData.GetString("status");
                            if (permissionStatus != null)
                            {
                                var grunted = permissionStatus == "granted";
                                if (permissionName == "publish_actions")
                                {
                                    isPublishingPermitted = grunted;
                                }
                                else if (permissionName == "user_friends")
                                {
                                    isFriendsPermitted = grunted;
                                }
                                else if (permissionName == "public_profile")
                                {
                                    isProfilePermitted = grunted;
                                }
                            }
                        }
                    }
                }
            }
            // The flags are assigned together after the loop, so a later entry for the same
            // permission overrides an earlier one.
            this.areFrindsPermitted = isFriendsPermitted;
            this.isSharingPermitted = isPublishingPermitted;
            this.isProfilePermitted = isProfilePermitted;
            if (DebugManager.IsDebugMode)
            {
                // In debug mode result.RawResult is read, so result must be non-null then.
                Debug.Log(string.Format("FacebookPlatform loaded permissions: areFrindsPermitted={0}, isSharingPermitted={1}, isProfilePermitted={2}: '{3}'", 
                    this.areFrindsPermitted, this.isSharingPermitted, this.isProfilePermitted, result.RawResult));
            }
        }
        
        /// <summary>
        /// Reads the first usable entry of "scores.data" and returns it as a one-key dictionary
        /// {"score": value}. Returns null when there is no "scores" key, no usable entry, or the
        /// entry has no score.
        /// </summary>
        private IDictionary<string, string> GetScores(JSONObject obj)
        {
            if (obj.ContainsKey("scores"))
            {
                Dictionary<string, string> scores = new Dictionary<string, string>();
                var scoresData = obj.GetObject("scores");
                if (scoresData != null)
                {
                    var values = scoresData.GetArray("data");
                    // Null or non-object entries are skipped. The first object entry ends the loop
                    // whether or not it has a score, so later entries are never read.
                    foreach (var value in values)
                    {
                        if (value != null && value.Obj != null)
                        {
                            var valueData = value.Obj.GetValue("score");
                            if (valueData != null)
                            {
                                // The score is kept as the JSON value's text, which GetIntScore
                                // later parses with long.TryParse.
                                scores.Add("score", valueData.ToString());
                            }
                            break;
                        }
                    }
                }
                if (scores.Any())
                {
                    return scores;
                }
            }
            return null;
        }
        #endregion

        #region Base callbacks
        /// <summary>
        /// Builds the friend list from the "data" array. With withInstalledApp, users keep their
        /// Facebook ids, get their first score attached, and the current user is added at the end.
        /// Without it, each friend gets an id generated from the name, and the original id becomes
        /// the invite token. An error, or a response without "data", sends null.
        /// </summary>
        private void FriendsCallback(bool withInstalledApp, Action<IEnumerable<ISocialUser>> onFinish, IResult result)
        {
            if (result.Error != null)
            {
                if (DebugManager.IsDebugMode)
                {
                    Debug.LogWarning(string.Format("FacebookPlatform failed to load friends due to error: '{0}' - '{1}'", result.Error, result.RawResult));
                }
                EventSender.SendEvent(onFinish, null);
                return;
            }
            if (DebugManager.IsDebugMode)
            {
                Debug.Log(string.Format("FacebookPlatform loaded user friends: '{0}'", EventSender.NormalizeMessage(result.RawResult)));
            }

            var friends = new Dictionary<string, ISocialUser>();
            var properties = JsonSerializer.GetProperties(result.RawResult);
            var data = properties.GetArray("data");
            if (data != null)
            {
                var names = new List<string>();
                foreach (var d in data)
                {
                    if (d != null && d.Obj != null)
                    {
                        var friendData = d.Obj;
                        var user = this.ParseProfile(friendData);
                        if (user != null)
                        {
                            // Only the app-user query asks for scores, so the score lookup happens
                            // only on this branch.
                            if (withInstalledApp)
                            {
                                friends.Add(user.UserId, user);
                                var score = this.GetScores(friendData);
                                if (score != null && score.Any())
                                {
                                    user.Update(user.Name, user.IconUrl, score, user.InviteToken);
                                }
                            }
                            else
                            {
                                // Invitable friends get an id derived from their name, and a
                                // repeated name gets a numbered key. Example: three friends named
                                // "Ann" use the keys "Ann", "Ann2" and "Ann3", counting the
                                // earlier occurrences in names.
                                string id;
                                if (!names.Contains(user.Name))
                                {
                                    id = IdGenerator.ConvertKeyToId(user.Name).ToString();
                                }
                                else
                                {
                                    id = IdGenerator.ConvertKeyToId(user.Name + (names.Count(n => string.Equals(user.Name, n)) + 1)).ToString();
                                }
                                // The id from the response is the fifth constructor argument, so
                                // it becomes InviteToken, while UserId is the generated id.
                                var aUser = new SocialUser(id, user.Name, user.IconUrl, user.Scores, user.UserId);
                                friends.Add(aUser.UserId, aUser);
                                names.Add(user.Name);

                                // inviteTokens persists across calls, so loading friends again
                                // refreshes the token for an existing generated id instead of
                                // adding it twice.
                                if (this.inviteTokens.ContainsKey(id))
                                {
                                    this.inviteTokens[aUser.UserId] = aUser.InviteToken;
                                }
                                else
                                {
                                    this.inviteTokens.Add(aUser.UserId, aUser.InviteToken);
                                }
                            }
                        }
                    }
                }
                // The logged-in user is added so a list of friends with the app also contains the
                // player, with no scores attached.
                if (withInstalledApp)
                {
                    friends.Add(this.UserId, new SocialUser(this.UserId, this.Name, this.IconUrl, null, null));
                }
                EventSender.SendEvent(onFinish, friends.Values);
                return;
            }
            EventSender.SendEvent(onFinish, null);
        }

        /// <summary>
        /// Builds leaderboard users from "data", where each entry holds a "user" object and a
        /// "score" value; the score is stored as {"score": value}. Users without an icon get one
        /// from the usersImageUrls cache or from an asynchronous lookup. An error, or a response
        /// without "data", sends null.
        /// </summary>
        private void LeadersCallback(Action<IEnumerable<ISocialUser>> onFinish, IResult result)
        {
            if (result.Error != null)
            {
                Debug.LogWarning(string.Format("FacebookPlatform failed to load leaders due to error: '{0}' - '{1}'", result.Error, result.RawResult));
                EventSender.SendEvent(onFinish, null);
                return;
            }
            Debug.Log(string.Format("FacebookPlatform loaded leaders: '{0}'", EventSender.NormalizeMessage(result.RawResult)));
            
            // Leaders are stored by user id so the icon lookup's callback can find the same
            // SocialUser instance later.
            var leaders = new Dictionary<string, SocialUser>();
            var properties = JsonSerializer.GetProperties(result.RawResult);
            var data = properties.GetArray("data");
            if(data != null)
            {
                foreach (var d in data)
                {
                    if (d != null && d.Obj != null)
                    {
                        var scoreData = d.Obj;
                        var userData = scoreData.GetObject("user");
                        if (userData != null)
                        {
                            var user = this.ParseProfile(userData);
                            if (user != null)
                            {
                                leaders.Add(user.UserId, user);

                                // The icon handling below runs only for entries that have a score.
                                var score = scoreData.GetValue("score");
                                if(score != null)
                                {
                                    var s = new Dictionary<string, string>{ { "score", score.ToString() } };
                                    user.Update(user.Name, user.IconUrl, s, user.InviteToken);

                                    if (string.IsNullOrEmpty(user.IconUrl))
                                    {
                                        string userIconUrl;
                                        // A cached URL is applied at once. Otherwise the picture
                                        // URL for a FriendImageSize square is resolved.
                                        if (!this.usersImageUrls.TryGetValue(user.UserId, out userIconUrl))
                                        {
                                            userIconUrl = FacebookBaseService.GetApiPictureURL(user.UserId, FriendImageSize, FriendImageSize);
                                            // The lookup may finish after onFinish has already
                                            // delivered the leaders. The delivered SocialUser is
                                            // then updated in place and raises Changed with its
                                            // user id.
                                            this.GetSocialImageURL(userIconUrl, (url) =>
                                            {
                                                if (!string.IsNullOrEmpty(url))
                                                {
                                                    // The URL is cached whether or not the user is still
                                                    // in leaders, so later leaderboard loads use it
                                                    // directly.
                                                    if (!this.usersImageUrls.ContainsKey(user.UserId))
                                                    {
                                                        this.usersImageUrls.Add(user.UserId, url);
                                                    }
                                                    else
                                                    {
                                                        this.usersImageUrls[user.UserId] = url;
                                                    }

                                                    SocialUser leaderUser;
                                                    if (leaders.TryGetValue(user.UserId, out leaderUser))
                                                    {
                                                        leaderUser.Update(leaderUser.Name, url, leaderUser.Scores, leaderUser.InviteToken);
                                                    }
                                                }
                                            });
                                        }
                                        else
                                        {
                                            user.Update(user.Name, userIconUrl, user.Scores, user.InviteToken);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Values are cast to ISocialUser because the dictionary holds the private
                // SocialUser type.
                EventSender.SendEvent(onFinish, leaders.Values.Cast<ISocialUser>());
                return;
            }
            EventSender.SendEvent(onFinish, null);
        }

        /// <summary>
        /// Parses a response to the ids query, which is an object keyed by user id. Only the
        /// requested ids are read, in list order; empty ids, ids absent from the response and
        /// repeats are skipped. Returns null on an error and otherwise the parsed users, possibly
        /// none, sending the same value to onFinish.
        /// </summary>
        private IEnumerable<ISocialUser> UsersCallback(IEnumerable<string> userIdList, Action<IEnumerable<ISocialUser>> onFinish, IResult result)
        {
            if (result.Error != null)
            {
                Debug.LogWarning(string.Format("FacebookPlatform failed to load users due to error: '{0}' - '{1}'", result.Error, result.RawResult));
                EventSender.SendEvent(onFinish, null);
                return null;
            }
            if (DebugManager.IsDebugMode)
            {
                Debug.Log(string.Format("FacebookPlatform loaded users: '{0}'", EventSender.NormalizeMessage(result.RawResult)));
            }
            
            var users = new Dictionary<string, ISocialUser>();
            var properties = JsonSerializer.GetProperties(result.RawResult);
            // Here the top-level properties are the per-user objects themselves; this response has
            // no "data" array.
            var data = properties;
            foreach(var idd in userIdList)
            {
                if (string.IsNullOrEmpty(idd) || !data.ContainsKey(idd))
                {
                    continue;
                }
                var d = data.GetObject(idd);
                if (d != null)
                {
                    var userData = d;
                    var user = this.ParseProfile(userData);
                    if (user != null && !users.ContainsKey(idd))
                    {
                        users.Add(idd, user);
                    }
                }
            }
            var p = users.Values.ToList();
            EventSender.SendEvent(onFinish, p);
            return p;
        }
        #endregion

        #region Interface
        /// <summary>
        /// Shares a texture for the current user. Without publish permission, it first requests it,
        /// reloads the profile to refresh the flags, and shares only if the permission is now
        /// granted. Returns true once a request has started, and false when not logged in or when
        /// ShareTexture rejects its input.
        /// </summary>
        public bool Share(Texture2D texture, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish)
        {
            if (this.IsLoggedIn && !this.IsSharingPermitted)
            {
                Debug.Log("FacebookExtService started logining with publish permissions...");
                FB.LogInWithPublishPermissions(LoginPublishPermissions, (result) =>
                {
                    if (result.Error != null)
                    {
                        Debug.LogWarning(string.Format("FacebookExtService failed to login with publish permissions due to error: '{0}' - '{1}'", result.Error, result.RawResult));
                        EventSender.SendEvent(onFinish, false);
                        return;
                    }
                    // The inherited UpdateProfile takes a callback with the raw profile result.
                    // Its properties are then passed to the override above, which runs
                    // UpdatePermissions.
                    this.UpdateProfile((r) =>
                    {
                        if (r.Error != null)
                        {
                            Debug.LogWarning(string.Format("FacebookExtService failed to load user profile due to error: '{0}' - '{1}'", r.Error, r.RawResult));
                            return;
                        }
                        var properties = JsonSerializer.GetProperties(r.RawResult);
                        this.UpdateProfile(r, properties);
                        // The share proceeds on the freshly read flag, since the login result
                        // alone does not show whether publish_actions was granted.
                        if (this.IsSharingPermitted)
                        {
                            Debug.LogFormat("FacebookExtService logged in with publish permissions: '{0}'", r.RawResult);
                            this.ShareTexture(texture, linkUrl, textureName, caption, linkText, onFinish);
                        }
                        else
                        {
                            Debug.LogWarning(string.Format("FacebookExtService failed to login with publish permissions due to failed to get permission: '{0}'", r.RawResult));
                            EventSender.SendEvent(onFinish, false);
                        }
                    });
                });
                return true;
            }
            else if (this.IsLoggedIn)
            {
                return this.ShareTexture(texture, linkUrl, textureName, caption, linkText, onFinish);
            }
            return false;
        }

        /// <summary>
        /// Same permission flow as the texture overload, but posts an existing picture URL to the
        /// feed directly, with no uploaded photo behind it.
        /// </summary>
        public bool Share(string pictureUrl, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish)
        {
            if (this.IsLoggedIn && !this.IsSharingPermitted)
            {
                Debug.Log("FacebookExtService started logining with publish permissions...");
                FB.LogInWithPublishPermissions(LoginPublishPermissions, (result) =>
                {
                    if (result.Error != null)
                    {
                        Debug.LogWarning(string.Format("FacebookExtService failed to login with publish permissions due to error: '{0}' - '{1}'", result.Error, result.RawResult));
                        EventSender.SendEvent(onFinish, false);
                        return;
                    }
                    this.UpdateProfile((r) =>
                    {
                        if (r.Error != null)
                        {
                            Debug.LogWarning(string.Format("FacebookExtService failed to load user profile due to error: '{0}' - '{1}'", r.Error, r.RawResult));
                            return;
                        }
                        var properties = JsonSerializer.GetProperties(r.RawResult);
                        this.UpdateProfile(r, properties);
                        if (this.IsSharingPermitted)
                        {
                            Debug.LogFormat("FacebookExtService logged in with publish permissions: '{0}'", r.RawResult);
                            // post is null because no photo was uploaded here that could be
                            // deleted.
                            this.ShareTexture(pictureUrl, linkUrl, textureName, caption, linkText, null, onFinish);
                        }
                        else
                        {
                            Debug.LogWarning(string.Format("FacebookExtService failed to login with publish permissions due to failed to get permission: '{0}'", r.RawResult));
                            EventSender.SendEvent(onFinish, false);
                        }
                    });
                });
                return true;
            }
            else if (this.IsLoggedIn)
            {
                return this.ShareTexture(pictureUrl, linkUrl, textureName, caption, linkText, null, onFinish);
            }
            return false;
        }

        /// <summary>
        /// Posts a feed story with the picture, linking to linkUrl, or to the picture URL when
        /// linkUrl is empty. Sends false and returns false when pictureUrl or textureName is empty.
        /// A response with an error, or without an "id", counts as failure; in the latter case a
        /// photo post named by post is deleted.
        /// </summary>
        private bool ShareTexture(string pictureUrl, string linkUrl, string textureName, string caption, string linkText, string post, Action<bool> onFinish)
        {
            if (string.IsNullOrEmpty(pictureUrl) || string.IsNullOrEmpty(textureName))
            {
                EventSender.SendEvent(onFinish, false);
                return false;
            }
            Debug.Log(string.Format("FacebookPlatform started '{0}' feed to '{1}' (link: '{2}', name:'{3}', caption:'{4}', description:'{5}')...", caption, pictureUrl, linkUrl,
                Application.productName, caption, linkText));
            // The link and picture are wrapped in Uri, which throws on a malformed linkUrl. The
            // picture url is used as the link when linkUrl is empty.
            FB.FeedShare(String.Empty, new Uri(string.IsNullOrEmpty(linkUrl) ? pictureUrl : linkUrl), Application.productName, caption, linkText, new Uri(pictureUrl), String.Empty, (res) =>
                {
                    // res.Error counts as failure only when it is non-empty.
                    bool wasError = !string.IsNullOrEmpty(res.Error);
                    var wasUploaded = false;
                    if (!wasError)
                    {
                        var p = JsonSerializer.GetProperties(res.RawResult);
                        var id = p.ContainsKey("id") ? p.GetString("id") : null;
                        // A response without an id sets both flags: it is reported as failure,
                        // logged as "Terminated" when there is no error text, and marks the
                        // uploaded photo post for removal.
                        if (string.IsNullOrEmpty(id))
                        {
                            wasError = true;
                            wasUploaded = true;
                        }
                    }
                    if (wasError)
                    {
                        Debug.LogWarning(string.Format("FacebookPlatform failed to feed '{0}' due to error: '{1}' - '{2}'",
                            caption, !string.IsNullOrEmpty(res.Error) ? res.Error : "Terminated", res.RawResult));
                        EventSender.SendEvent(onFinish, false);

                        // Deletion runs only for a missing id, not for an SDK error, and only when
                        // a photo post id was passed in. onFinish has already received false
                        // before the delete request starts.
                        if(!string.IsNullOrEmpty(post) && wasUploaded)
                        {
                            Debug.Log(string.Format("FacebookPlatform started '{0}' post with '{1}' picture deleting...", pictureUrl, textureName));
                            FB.API(string.Format(DeletePostQueryTemlate, post), HttpMethod.DELETE, (rd) =>
                            {
                                if (rd.Error != null)
                                {
                                    Debug.LogWarning(string.Format("FacebookPlatform failed to '{0}' post due to error: '{1}' - '{2}'", pictureUrl, rd.Error, rd.RawResult));
                                }
                                Debug.Log(string.Format("FacebookPlatform deleted '{0}' post", pictureUrl));
                            });
                        }
                        return;
                    }
                    Debug.Log(string.Format("FacebookPlatform finished '{0}' feed: '{1}'", caption, res.RawResult));
                    EventSender.SendEvent(onFinish, true);
                });
            return true;
        }

        /// <summary>
        /// Shares a texture in two steps. It uploads the texture as a PNG photo to the current
        /// user's photos, then reads the photo's image list and posts the widest image's URL to the
        /// feed through the string overload, with the photo id as post. Sends false and returns
        /// false for a null texture or an empty textureName, and each later failure also sends
        /// false.
        /// </summary>
        private bool ShareTexture(Texture2D texture, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish)
        {
            if (texture == null || string.IsNullOrEmpty(textureName))
            {
                EventSender.SendEvent(onFinish, false);
                return false;
            }
            var iconData = texture.EncodeToPNG();
            var wwwForm = new WWWForm();
            wwwForm.AddBinaryData("image", iconData, string.Format("{0}.png", textureName));

            // no_story asks the photos endpoint not to publish its own story for the upload; the
            // feed post made afterwards is the share.
            wwwForm.AddField("no_story", "true");
            if (!string.IsNullOrEmpty(caption))
            {
                wwwForm.AddField("message", caption);
            }
            Debug.Log(string.Format("FacebookPlatform started sharing '{0}' texture...", textureName));
            FB.API(PhotosQuery, HttpMethod.POST, (result) =>
            {
                if (result.Error != null)
                {
                    Debug.LogWarning(string.Format("FacebookPlatform failed to share '{0}' texture due to error: '{1}' - '{2}'", textureName, result.Error, result.RawResult));
                    EventSender.SendEvent(onFinish, false);
                    return;
                }
                Debug.Log(string.Format("FacebookPlatform shared '{0}' texture: {1}", textureName, EventSender.NormalizeMessage(result.RawResult)));
                var properties = JsonSerializer.GetProperties(result.RawResult);
                // The upload response's "id" identifies the photo. Without it nothing can be
                // fetched or deleted, so the share fails.
                var id = properties.GetString("id");
                if (id != null)
                {
                    Debug.Log(string.Format("FacebookPlatform started loading '{0}' post picture url...", id));
                    FB.API(string.Format(GetPostQueryTemlate, id), HttpMethod.GET, (r) =>
                    {
                        if (r.Error != null)
                        {
                            Debug.LogWarning(string.Format("FacebookPlatform failed to load '{0}' post picture url due to error: '{1}' - '{2}'", id, r.Error, r.RawResult));
                            EventSender.SendEvent(onFinish, false);
                            return;
                        }
                        properties = JsonSerializer.GetProperties(r.RawResult);
                        var picture = string.Empty;
                        // kernel holds the largest width seen so far. An image replaces the choice
                        // only if its width is strictly larger and it has a source. Example:
                        // widths 480, 1080, 1080 and 720 pick the first 1080-wide source and leave
                        // kernel at 1080.
                        var kernel = 0;
                        var images = properties.GetArray("images");
                        if(images != null)
                        {
                            foreach (var i in images)
                            {
                                if (i == null || i.Obj == null)
                                {
                                    continue;
                                }
                                var imgData = i.Obj;
                                int width;
                                var widthData = imgData.GetValue("width");
                                if (widthData != null && int.TryParse(widthData.ToString(), out width) && width > kernel)
                                {
                                    var source = imgData.GetString("source");
                                    if(!string.IsNullOrEmpty(source))
                                    {
                                        kernel = width;
                                        picture = source;
                                    }
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(picture))
                        {
                            // Escaped slashes from the JSON text are turned back into plain
                            // slashes before the URL is used.
                            picture = picture.Replace(@"\/", "/");
                            Debug.Log(string.Format("FacebookPlatform loaded '{0}' post '{1}' {2}px picture url: {3}", id, picture, kernel, EventSender.NormalizeMessage(r.RawResult)));
                            var url = picture;
                            if (!string.IsNullOrEmpty(this.sharePictureDomen))
                            {
                                url = picture.Replace("https://", string.Empty);
                                url = url.Replace(url.Substring(0, url.IndexOf("/")), this.sharePictureDomen);
                                if (!url.StartsWith(this.sharePictureDomen))
                                {
                                    url = picture;
                                }
                            }
                            Debug.Log(string.Format("FacebookPlatform started '{0}' feed to '{1}'...", caption, url));
                            // The photo id is passed as post so that a feed response without an id
                            // removes the uploaded photo.
                            this.ShareTexture(url, string.IsNullOrEmpty(linkUrl) ? url : linkUrl, textureName, caption, linkText, id, onFinish);
                        }
                        else
                        {
                            Debug.LogWarning(string.Format("FacebookPlatform failed to load '{0}' post picture url: '{1}'", id, r.RawResult));
                            EventSender.SendEvent(onFinish, false);
                            return;
                        }
                    });
                }
                else
                {
                    Debug.LogWarning(string.Format("FacebookPlatform failed to share '{0}' texture due to failed to get post id: '{1}'", textureName, result.RawResult));
                    EventSender.SendEvent(onFinish, false);
                    return;
                }
            }, wwwForm);
            return true;
        }
        
        /// <summary>
        /// Likes the object with the given id. Sends false and returns false for an empty id.
        /// Otherwise it follows the same publish permission flow as Share before calling LikePage,
        /// and returns false when not logged in.
        /// </summary>
        public bool Like(string objectId, Action<bool> onFinish)
        {
            if (string.IsNullOrEmpty(objectId))
            {
                EventSender.SendEvent(onFinish, false);
                return false;
            }
            if (IsLoggedIn && !IsSharingPermitted)
            {
                Debug.Log("FacebookExtService started logining with publish permissions...");
                FB.LogInWithPublishPermissions(LoginPublishPermissions, (result) =>
                {
                    if (result.Error != null)
                    {
                        Debug.LogWarning(string.Format("FacebookExtService failed to login with publish permissions due to error: '{0}' - '{1}'", 
                            result.Error, result.RawResult));
                        EventSender.SendEvent(onFinish, false);
                        return;
                    }
                    this.UpdateProfile((r) =>
                    {
                        if (r.Error != null)
                        {
                            Debug.LogWarning(string.Format("FacebookExtService failed to load user profile due to error: '{0}' - '{1}'", r.Error, r.RawResult));
                            return;
                        }
                        var properties = JsonSerializer.GetProperties(r.RawResult);
                        this.UpdateProfile(r, properties);
                        if (this.IsSharingPermitted)
                        {
                            Debug.LogFormat("FacebookExtService logged in with publish permissions: '{0}'", r.RawResult);
                            this.LikePage(objectId, onFinish);
                        }
                        else
                        {
                            Debug.LogWarning(string.Format("FacebookExtService failed to login with publish permissions due to failed to get permission: '{0}'", r.RawResult));
                            EventSender.SendEvent(onFinish, false);
                        }
                    });
                });
                return true;
            }
            else if (IsLoggedIn)
            {
                return this.LikePage(objectId, onFinish);
            }
            return false;
        }

        /// <summary>
        /// Sends the like as a POST to "{objectId}/likes" and reports the outcome through onFinish.
        /// Returns true once the request is sent.
        /// </summary>
        private bool LikePage(string objectId, Action<bool> onFinish)
        {
            if (string.IsNullOrEmpty(objectId))
            {
                EventSender.SendEvent(onFinish, false);
                return false;
            }
            Debug.Log(string.Format("FacebookPlatform started liking '{0}' object...", objectId));
            // A successful like reports true; failure reports false.
            FB.API(string.Format(LikeQueryTemlate, objectId), HttpMethod.POST, (result) =>
            {
                if (result.Error != null)
                {
                    Debug.LogWarning(string.Format("FacebookPlatform failed to liki '{0}' object due to error: '{1}' - '{2}'",
                        objectId, result.Error, result.RawResult));
                    EventSender.SendEvent(onFinish, false);
                    return;
                }
                Debug.Log(string.Format("FacebookPlatform liked '{0}' object: {1}", objectId, EventSender.NormalizeMessage(result.RawResult)));
                EventSender.SendEvent(onFinish, true);
            }, new WWWForm());
            return true;
        }
        #endregion

        #region Variables & Types
        /// <summary>
        /// Mutable user record handed to callers. Later changes to name, icon or scores raise
        /// Changed with the user id.
        /// </summary>
        private class SocialUser : ISocialUser, IUser
        {
            public SocialUser(string userId, string name, string iconUrl, IDictionary<string, string> scores, string inviteToken)
            {
                // UserId stays empty while the constructor calls Update, so building a user never
                // raises Changed; the real id is set afterwards.
                this.UserId = string.Empty;
                this.Update(name, iconUrl, scores, inviteToken);
                this.UserId = userId;
            }

            public event Action<string> Changed;

            public bool Update(string name, string iconUrl, IDictionary<string, string> scores, string inviteToken)
            {
                // Scores are compared by reference, so a new dictionary with equal contents still
                // counts as a change. A changed InviteToken alone does not count.
                var wasChanged = this.Name != name || this.IconUrl != iconUrl || !ReferenceEquals(this.Scores, scores);
                this.Name = name;
                this.IconUrl = iconUrl;
                this.Scores = scores;
                this.InviteToken = inviteToken;
                // Users with an empty id never raise Changed.
                if (wasChanged && !string.IsNullOrEmpty(this.UserId))
                {
                    EventSender.SendEvent(this.Changed, this.UserId);
                }
                return wasChanged;
            }

            private bool Update(SocialUser user)
            {
                if (user == null || user.UserId != this.UserId)
                {
                    return false;
                }
                return this.Update(user.Name, user.IconUrl, user.Scores, user.InviteToken);
            }

            private bool Update(ISocialUser user)
            {
                if (user == null || user.UserId != this.UserId)
                {
                    return false;
                }
                return this.Update(user.Name, user.IconUrl, user.Scores, this.InviteToken);
            }

            public string UserId { get; private set; }

            public string Name { get; private set; }

            public string IconUrl { get; private set; }
            
            public string InviteToken { get; private set; }

            public IDictionary<string, string> Scores { get; private set; }

            /// <summary>
            /// Returns the named score parsed as a long, with ok set to true. A missing score, null
            /// Scores, an empty name, or text that isn't a whole number gives 0 with ok false.
            /// Example: "120" gives 120, and "12.5" gives 0.
            /// </summary>
            long IUser.GetIntScore(string name, out bool ok)
            {
                ok = false;
                var score = this.GetStringScore(name);
                if (string.IsNullOrEmpty(score))
                {
                    return 0;
                }
                long value;
                if (long.TryParse(score, out value))
                {
                    ok = true;
                    return value;
                }
                return 0;
            }

            /// <summary>
            /// Returns null rather than throwing when there are no scores, the name is empty or the
            /// key is missing.
            /// </summary>
            public string GetStringScore(string name)
            {
                if (this.Scores == null || string.IsNullOrEmpty(name))
                {
                    return null;
                }
                string value;
                if (this.Scores.TryGetValue(name, out value))
                {
                    return value;
                }
                return null;
            }
        }

        /// <summary>
        /// Appended to queries that already contain "?", adding a result limit as another
        /// parameter.
        /// </summary>
        private const string LimitTemplate = "&limit={0}";

        /// <summary>
        /// Friends who use the app, with their score entries and picture URL; parsed by
        /// FriendsCallback's withInstalledApp branch.
        /// </summary>
        private const string FriendsWithAppQuery = "me/friends?fields=id,name,scores.fields(score),picture.fields(url)";
        /// <summary>
        /// Friends who can be invited. Their returned ids become the invite tokens used as app
        /// request recipients.
        /// </summary>
        private const string FriendsWithoutAppQuery = "me/invitable_friends?fields=id,name,picture.fields(url)";
        /// <summary>
        /// Batch profile query. {0} is a comma-separated id list, and the response is keyed by
        /// those ids.
        /// </summary>
        private const string UsersQueryTemlate = "?ids={0}&fields=id,name,picture.fields(url)";
        /// <summary>
        /// Application-wide score list. Each entry carries the user and score read by
        /// LeadersCallback.
        /// </summary>
        private const string LeadersQuery = "app/scores?fields=user,score";
        private const string ScoresQuery = "me/scores";
        private const string PhotosQuery = "me/photos";
        /// <summary>
        /// {0} is an uploaded photo id. The images field lists the photo's sizes, each with a width
        /// and a source.
        /// </summary>
        private const string GetPostQueryTemlate = "{0}?fields=source,picture,images";
        /// <summary>
        /// {0} is the photo post id, deleted with an HTTP DELETE after a feed share that returned
        /// no id.
        /// </summary>
        private const string DeletePostQueryTemlate = "{0}"; // post
        private const string LikeQueryTemlate = "{0}/likes"; // object
        /// <summary>
        /// Permission requested before sharing or liking. UpdatePermissions maps its grant to
        /// isSharingPermitted.
        /// </summary>
        private static readonly List<string> LoginPublishPermissions = new List<string> { "publish_actions" };
        private bool areFrindsPermitted;
        private bool isSharingPermitted;
        private bool isProfilePermitted;

        /// <summary>
        /// Empty means uploaded photo URLs are shared unchanged.
        /// </summary>
        private string sharePictureDomen = string.Empty;
        /// <summary>
        /// Keyed by user id. It is filled only by successful app requests and never cleared here.
        /// </summary>
        private Dictionary<string, ISocialUser> invitedFriends = new Dictionary<string, ISocialUser>();
        /// <summary>
        /// Maps an invitable friend's name-derived id to the id returned for that friend, which is
        /// sent as the app request recipient.
        /// </summary>
        private Dictionary<string, string> inviteTokens = new Dictionary<string, string>();
        /// <summary>
        /// Cache of resolved leaderboard picture URLs by user id, reused across leaderboard loads.
        /// </summary>
        private Dictionary<string, string> usersImageUrls = new Dictionary<string, string>();
        #endregion
    }
}
