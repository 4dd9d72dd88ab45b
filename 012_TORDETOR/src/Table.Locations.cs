/*
 * Stores and reads the folders that e-mails were filed to, keyed by moniker, over an IConnection.
 * Writes go through LocationParameters, which first finds or adds the client and matter rows in
 * CUSTOM_DATA and the owner row in OWNER_DATA and passes their SIDs on. So InsertRow and
 * UpdateIfExists both write those tables before the location row itself. Every read appends a
 * WHERE or ORDER BY clause to the shared SELECT and goes through Select, which turns each row into
 * a Hashtable. Delete removes the address and conversation links before the location, because
 * those links are found through the location's SID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace TORDETOR
{
    public static partial class Table
    {
        /// <summary>
        /// LOCATIONS: the folders e-mails were filed to, one row per moniker, with the client,
        /// matter and owner descriptions kept in CUSTOM_DATA and OWNER_DATA. A location is
        /// returned as a Hashtable under the keys the filing core adds it with.
        /// </summary>
        public static class Locations
        {
            /// <summary>
            /// This is the column list for every read. It ends with a space so Select can append a
            /// WHERE or ORDER BY clause directly. The joins are LEFT JOINs, so a location with no
            /// client, matter or owner row is still returned, with those description columns null.
            /// </summary>
            private const string SELECT = @"SELECT l.SID, l.Moniker, l.FolderName, l.FolderPath, l.WSName, l.Client, l.Matter, l.DBName,
                l.FolderId, l.Luggage, l.WorkspaceID, l.DefaultSecurity, l.FiledTime,
                c.CustomDescription AS ClientDescription, m.CustomDescription AS MatterDescription,
                o.Alias AS Owner, o.Description AS OwnerDescription
                FROM LOCATIONS l
                LEFT JOIN CUSTOM_DATA c ON c.SID = l.CLIENT_SID
                LEFT JOIN CUSTOM_DATA m ON m.SID = l.MATTER_SID
                LEFT JOIN OWNER_DATA o ON o.SID = l.OWNER_SID ";

            // The custom field numbers of the client and the matter.
            private const int CLIENT_FIELD = 1;
            private const int MATTER_FIELD = 2;

            /// <summary>
            /// Adds a new location with Accessed starting at 1 and returns its SID as text through
            /// InsertAndGetSID, or an empty string when the insert did not add exactly one row. No
            /// lookup by moniker happens here; UpdateIfExists is the method that looks for an
            /// existing moniker.
            /// </summary>
            public static string InsertRow(IConnection connection, InputParserLocations input)
            {
                // The parameters are built before the insert runs, so the CUSTOM_DATA and
                // OWNER_DATA writes inside LocationParameters happen even when this insert then
                // adds no row.
                return InsertAndGetSID(connection, @"INSERT INTO LOCATIONS(FolderName, FolderPath, Luggage, Client, Matter, Moniker, FolderId,
                    DBName, WSName, Accessed, FiledTime, WorkspaceID, CLIENT_SID, MATTER_SID, OWNER_SID, DefaultSecurity)
                    VALUES(@FolderName, @FolderPath, @Luggage, @Client, @Matter, @Moniker, @FolderId, @DBName, @WSName, 1, @FiledTime,
                    @WorkspaceID, @ClientSID, @MatterSID, @OwnerSID, @DefaultSecurity)", LocationParameters(connection, input));
            }

            /// <summary>
            /// Refreshes the location with the input's moniker and counts one more use of it;
            /// false, with an empty sSID, when there is none.
            /// </summary>
            public static bool UpdateIfExists(IConnection connection, InputParserLocations input, out string sSID)
            {
                // The lookup comes first so that LocationParameters, which writes client, matter
                // and owner rows, runs only for a moniker that already exists.
                sSID = connection.GetValue("SELECT SID FROM LOCATIONS WHERE Moniker = @Moniker",
                    ParametersBuilder.CreateInstance().Add("Moniker", input.Moniker), "SID");
                if (string.IsNullOrEmpty(sSID))
                {
                    return false;
                }
                // Accessed counts uses: a row with Accessed NULL becomes 0 + 1 = 1, and one at 4
                // becomes 5. Every other column is overwritten from the input, so an input with no
                // client, matter or owner passes a null SID for it.
                connection.ExecuteNonQuery(@"UPDATE LOCATIONS SET FolderName = @FolderName, FolderPath = @FolderPath, Luggage = @Luggage,
                    Client = @Client, Matter = @Matter, FolderId = @FolderId, DBName = @DBName, WSName = @WSName,
                    Accessed = COALESCE(Accessed, 0) + 1, FiledTime = @FiledTime, WorkspaceID = @WorkspaceID, CLIENT_SID = @ClientSID,
                    MATTER_SID = @MatterSID, OWNER_SID = @OwnerSID, DefaultSecurity = @DefaultSecurity WHERE Moniker = @Moniker",
                    LocationParameters(connection, input));
                return true;
            }

            public static Hashtable[] SelectByLuggageTag(IConnection connection, InputParserSuggestions input)
            {
                // An empty tag returns an empty array without running a query.
                return string.IsNullOrEmpty(input.LuggageTag) ? new Hashtable[] { }
                    : Select(connection, "WHERE l.Luggage = @Luggage", ParametersBuilder.CreateInstance().Add("Luggage", input.LuggageTag));
            }

            public static Hashtable[] SelectByConversationThread(IConnection connection, InputParserSuggestions input)
            {
                // Locations are reached through CONVERSATIONS_LOCATIONS and CONVERSATIONS, newest
                // filing first. An empty thread returns an empty array without running a query.
                return string.IsNullOrEmpty(input.ConversationThread) ? new Hashtable[] { }
                    : Select(connection, @"WHERE l.SID IN (SELECT cl.LocationId FROM CONVERSATIONS_LOCATIONS cl
                        JOIN CONVERSATIONS cv ON cv.SID = cl.ConversationId WHERE cv.Conversation = @Conversation)
                        ORDER BY l.FiledTime DESC", ParametersBuilder.CreateInstance().Add("Conversation", input.ConversationThread));
            }

            /// <summary>
            /// The locations the given addresses were filed to, those shared with most of the
            /// addresses first.
            /// </summary>
            public static Hashtable[] SelectByActors(IConnection connection, InputParserSuggestions input)
            {
                List<string> listActors = input.GetActors();
                // With no addresses the IN list would be empty, so an empty array is returned
                // without running a query.
                if (listActors.Count == 0)
                {
                    return new Hashtable[] { };
                }
                ParametersBuilder param = ParametersBuilder.CreateInstance();
                // The same tag list goes into both the IN filter and the ORDER BY count, so both
                // refer to the one set of parameters added to param. With addresses a, b and c, a
                // location linked to all three sorts ahead of one linked only to b. Locations with
                // equal counts are ordered by latest FiledTime.
                string sTags = param.AddDynamicTags(listActors);
                return Select(connection, @"WHERE l.SID IN (SELECT al.LocationId FROM ACTORS_LOCATIONS al JOIN ACTORS a ON a.SID = al.ActorId
                    WHERE a.Address IN (" + sTags + @"))
                    ORDER BY (SELECT COUNT(*) FROM ACTORS_LOCATIONS al JOIN ACTORS a ON a.SID = al.ActorId
                    WHERE al.LocationId = l.SID AND a.Address IN (" + sTags + ")) DESC, l.FiledTime DESC", param);
            }

            public static Hashtable[] SelectRecent(IConnection connection, int nMaxLocations)
            {
                // LIMIT is bound as an Int32 parameter, so the result holds at most nMaxLocations
                // locations, most recently filed first.
                return Select(connection, "ORDER BY l.FiledTime DESC LIMIT @MaxLocations",
                    ParametersBuilder.CreateInstance().Add("MaxLocations", DbType.Int32, nMaxLocations));
            }

            public static Hashtable[] SelectByMonikers(IConnection connection, string[] sMonikers)
            {
                ParametersBuilder param = ParametersBuilder.CreateInstance();
                // Each moniker becomes its own parameter in the IN list. No ORDER BY is added, so
                // the result order is the database's and need not follow sMonikers.
                string sTags = param.AddDynamicTags(new List<string>(sMonikers));
                return Select(connection, "WHERE l.Moniker IN (" + sTags + ")", param);
            }

            /// <summary>
            /// Null when the moniker is unknown.
            /// </summary>
            public static Hashtable SelectByMoniker(IConnection connection, string sMoniker)
            {
                Hashtable[] arrFound = Select(connection, "WHERE l.Moniker = @Moniker", ParametersBuilder.CreateInstance().Add("Moniker", sMoniker));
                // If several rows share the moniker, only the first one the query returns is used.
                return arrFound.Length > 0 ? arrFound[0] : null;
            }

            /// <summary>
            /// Null when no location has the path.
            /// </summary>
            public static Hashtable SelectByFolderPath(IConnection connection, string sFolderPath)
            {
                Hashtable[] arrFound = Select(connection, "WHERE l.FolderPath = @FolderPath", ParametersBuilder.CreateInstance().Add("FolderPath", sFolderPath));
                // When several locations share the path, only the first row the query returns is
                // used.
                return arrFound.Length > 0 ? arrFound[0] : null;
            }

            /// <summary>
            /// Removes the location with its address and thread links; returns the number of
            /// locations removed.
            /// </summary>
            public static int Delete(IConnection connection, string sMoniker)
            {
                // The subquery finds the location's SID by moniker, so the link rows must go
                // before the LOCATIONS row. In the other order the subquery would find nothing and
                // the links would stay.
                const string LOCATION = "(SELECT SID FROM LOCATIONS WHERE Moniker = @Moniker)";
                connection.ExecuteNonQuery("DELETE FROM ACTORS_LOCATIONS WHERE LocationId IN " + LOCATION, ParametersBuilder.CreateInstance().Add("Moniker", sMoniker));
                connection.ExecuteNonQuery("DELETE FROM CONVERSATIONS_LOCATIONS WHERE LocationId IN " + LOCATION, ParametersBuilder.CreateInstance().Add("Moniker", sMoniker));
                // The count comes from this last statement only, so removed link rows are not
                // included. A result of 0 means no location had the moniker.
                return connection.ExecuteNonQuery("DELETE FROM LOCATIONS WHERE Moniker = @Moniker", ParametersBuilder.CreateInstance().Add("Moniker", sMoniker));
            }

            public static int DeleteAll(IConnection connection)
            {
                return connection.ExecuteNonQuery("DELETE FROM LOCATIONS");
            }

            private static Hashtable[] Select(IConnection connection, string sCondition, ParametersBuilder param)
            {
                var listLocations = new List<Hashtable>();
                // SelectRows gives null when the query failed, and that case ends the same as no
                // rows: an empty array.
                DataRowCollection rows = SelectRows(connection, SELECT + sCondition, param);
                if (rows != null)
                {
                    foreach (DataRow row in rows)
                    {
                        // Some keys differ from the columns: WSName becomes WorkspaceName, DBName
                        // becomes Database and Luggage becomes LuggageTag. Every value is text or
                        // null through ToText, except DefaultSecurity, which is passed through
                        // DefaultSecurityParser. The selected SID is not copied into the
                        // Hashtable.
                        listLocations.Add(new Hashtable
                        {
                            { "Moniker", ToText(row["Moniker"]) },
                            { "FolderName", ToText(row["FolderName"]) },
                            { "FolderPath", ToText(row["FolderPath"]) },
                            { "WorkspaceName", ToText(row["WSName"]) },
                            { "Client", ToText(row["Client"]) },
                            { "Matter", ToText(row["Matter"]) },
                            { "Database", ToText(row["DBName"]) },
                            { "FolderID", ToText(row["FolderId"]) },
                            { "LuggageTag", ToText(row["Luggage"]) },
                            { "WorkspaceID", ToText(row["WorkspaceID"]) },
                            { "ClientDescription", ToText(row["ClientDescription"]) },
                            { "MatterDescription", ToText(row["MatterDescription"]) },
                            { "Owner", ToText(row["Owner"]) },
                            { "OwnerDescription", ToText(row["OwnerDescription"]) },
                            { "DefaultSecurity", DefaultSecurityParser.GetDefaultSecurityFromDbNVarChar(ToText(row["DefaultSecurity"])) },
                            { "FiledTime", ToText(row["FiledTime"]) }
                        });
                    }
                }
                return listLocations.ToArray();
            }

            /// <summary>
            /// The location's values, with its client, matter and owner rows found or added.
            /// </summary>
            private static ParametersBuilder LocationParameters(IConnection connection, InputParserLocations input)
            {
                // The database is read once and used both for DBName and to scope the client,
                // matter and owner lookups.
                string sDatabase = input.Database;
                // The three SID parameters are evaluated while the builder is chained, so calling
                // this method already writes to CUSTOM_DATA and OWNER_DATA. A null WorkspaceID is
                // stored as an empty string.
                return ParametersBuilder.CreateInstance()
                    .Add("FolderName", input.FolderName)
                    .Add("FolderPath", input.FolderPath)
                    .Add("Luggage", input.LuggageTag)
                    .Add("Client", input.Client)
                    .Add("Matter", input.Matter)
                    .Add("Moniker", input.Moniker)
                    .Add("FolderId", DbType.Int32, input.FolderIDAsInt)
                    .Add("DBName", sDatabase)
                    .Add("WSName", input.WorkspaceName)
                    .Add("FiledTime", input.FiledTime)
                    .Add("WorkspaceID", input.WorkspaceID ?? string.Empty)
                    .Add("ClientSID", DbType.Int64, GetCustomDataSID(connection, sDatabase, CLIENT_FIELD, input.Client, input.ClientDescription))
                    .Add("MatterSID", DbType.Int64, GetCustomDataSID(connection, sDatabase, MATTER_FIELD, input.Matter, input.MatterDescription))
                    .Add("OwnerSID", DbType.Int64, GetOwnerSID(connection, sDatabase, input.Owner, input.OwnerDescription))
                    .Add("DefaultSecurity", input.DefaultSecurity);
            }

            /// <summary>
            /// The CUSTOM_DATA row of a client or matter alias, added or given the new
            /// description; null when there is no alias.
            /// </summary>
            private static object GetCustomDataSID(IConnection connection, string sDatabase, int nField, string sAlias, string sDescription)
            {
                // With no alias, no CUSTOM_DATA row is touched and the location gets a null SID.
                if (string.IsNullOrEmpty(sAlias))
                {
                    return null;
                }
                // A row is identified by database, field number and alias together. So one alias
                // used as both client and matter gives two rows, one with field 1 and one with
                // field 2.
                const string KEY = "DBName = @DBName AND FieldNumber = @FieldNumber AND Alias = @Alias";
                // A factory rather than one builder, so each of the three statements gets its own
                // fresh parameter set. A null description is stored as an empty string.
                Func<ParametersBuilder> param = () => ParametersBuilder.CreateInstance().Add("DBName", sDatabase)
                    .Add("FieldNumber", DbType.Int32, nField).Add("Alias", sAlias).Add("Description", sDescription ?? string.Empty);
                // Update comes first and insert runs only when no row matched. An existing alias
                // therefore keeps its SID and just takes the latest description.
                if (connection.ExecuteNonQuery("UPDATE CUSTOM_DATA SET CustomDescription = @Description WHERE " + KEY, param()) == 0)
                {
                    connection.ExecuteNonQuery("INSERT INTO CUSTOM_DATA(DBName, FieldNumber, Alias, CustomDescription) VALUES(@DBName, @FieldNumber, @Alias, @Description)", param());
                }
                // The SID is read back with the same key whether the row was updated or just
                // inserted. An empty result gives null; otherwise the text is parsed as a long for
                // the Int64 parameter.
                string sSID = connection.GetValue("SELECT SID FROM CUSTOM_DATA WHERE " + KEY, param(), "SID");
                return string.IsNullOrEmpty(sSID) ? null : (object)long.Parse(sSID);
            }

            /// <summary>
            /// The OWNER_DATA row of the owner, added or given the new description; null when
            /// there is no owner.
            /// </summary>
            private static object GetOwnerSID(IConnection connection, string sDatabase, string sOwner, string sDescription)
            {
                if (string.IsNullOrEmpty(sOwner))
                {
                    return null;
                }
                // This follows the update-then-insert steps of GetCustomDataSID, but the key is
                // database and alias only, with no field number.
                const string KEY = "DBName = @DBName AND Alias = @Alias";
                Func<ParametersBuilder> param = () => ParametersBuilder.CreateInstance().Add("DBName", sDatabase)
                    .Add("Alias", sOwner).Add("Description", sDescription);
                if (connection.ExecuteNonQuery("UPDATE OWNER_DATA SET Description = @Description WHERE " + KEY, param()) == 0)
                {
                    connection.ExecuteNonQuery("INSERT INTO OWNER_DATA(DBName, Alias, Description) VALUES(@DBName, @Alias, @Description)", param());
                }
                string sSID = connection.GetValue("SELECT SID FROM OWNER_DATA WHERE " + KEY, param(), "SID");
                return string.IsNullOrEmpty(sSID) ? null : (object)long.Parse(sSID);
            }
        }
    }
}
