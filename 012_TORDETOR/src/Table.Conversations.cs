namespace TORDETOR
{
    public static partial class Table
    {
        /// <summary>
        /// CONVERSATIONS: the conversation threads of filed messages, each once.
        /// </summary>
        public static class Conversations
        {
            /// <summary>
            /// The thread's SID, added when new; an empty string when there is no thread.
            /// </summary>
            public static string GetOrInsert(IConnection connection, string sConversation, string sSubject)
            {
                if (string.IsNullOrEmpty(sConversation))
                {
                    return string.Empty;
                }
                connection.ExecuteNonQuery("INSERT OR IGNORE INTO CONVERSATIONS(Conversation, Subject) VALUES(@Conversation, @Subject)",
                    ParametersBuilder.CreateInstance().Add("Conversation", sConversation).Add("Subject", sSubject));
                return connection.GetValue("SELECT SID FROM CONVERSATIONS WHERE Conversation = @Conversation",
                    ParametersBuilder.CreateInstance().Add("Conversation", sConversation), "SID");
            }

            /// <summary>
            /// Removes the threads no location refers to any more.
            /// </summary>
            public static int DeleteOrphans(IConnection connection)
            {
                return connection.ExecuteNonQuery("DELETE FROM CONVERSATIONS WHERE SID NOT IN (SELECT ConversationId FROM CONVERSATIONS_LOCATIONS)");
            }

            public static int DeleteAll(IConnection connection)
            {
                return connection.ExecuteNonQuery("DELETE FROM CONVERSATIONS");
            }
        }

        /// <summary>
        /// CONVERSATIONS_LOCATIONS: which threads were filed to which location.
        /// </summary>
        public static class ConversationLocations
        {
            public static void InsertRow(IConnection connection, string sConversationSID, string sLocationSID)
            {
                if (!string.IsNullOrEmpty(sConversationSID) && !string.IsNullOrEmpty(sLocationSID))
                {
                    connection.ExecuteNonQuery("INSERT OR IGNORE INTO CONVERSATIONS_LOCATIONS(ConversationId, LocationId) VALUES(@ConversationId, @LocationId)",
                        ParametersBuilder.CreateInstance().Add("ConversationId", sConversationSID).Add("LocationId", sLocationSID));
                }
            }

            public static int DeleteAll(IConnection connection)
            {
                return connection.ExecuteNonQuery("DELETE FROM CONVERSATIONS_LOCATIONS");
            }
        }
    }
}
