/*
 * Holds named string key constants so that code reading and writing by key uses one spelling.
 */
namespace Flow.Common
{
    public static class SessionKeys
    {
        /// <summary>
        /// All 21 values are distinct, and a new key must not repeat one; as const fields their
        /// text is compiled into every caller, so changing a value needs those callers rebuilt.
        /// </summary>
        public const string
           UserId = "uID",
           UserName = "uName",
           Login = "uLogin",
           LoginType = "uLoginType",
           Group = "uGroup",
           GroupName = "uGroupName",
           UserHubId = "uHubId",
           UserHubName = "uHub",
           UserTimeZoneId = "uTimeZoneId",
           ConfigAccess = "ConfigAccess",
           Channel = "currentChannel",
           ModerateTweetTopicId = "ModerateTweetTopicId",
           TweetQueue = "TweetQueue",
           TweetApprovedQueue = "TweetApprovedQueue",
           TweetQueueIsApproved = "TweetQueueIsApproved",
           RightTweetQueueListId = "RightTweetQueueListId",
           MessageLeftQueueT = "MessageLeftQueueT",
           MessageRightQueueT = "MessageRightQueueT",
           MessageQueueIsApproved = "MessageQueueIsApproved",
           StoryPrimaryTopicId = "StoryPrimaryTopicId",
           RundownShowIdKey = "RundownShowIdKey";
    }
}
