using System;
using System.Collections.Generic;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    /// <summary>
    /// Connection Managing ExtensionProvider
    /// </summary>
    public static class ConnectionExtensions
    {
        /// <summary>
        /// Determines whether connection list contains the specified connection identifier.
        /// </summary>
        /// <param name="connList">The connection list.</param>
        /// <param name="connectionId">The connection identifier.</param>
        /// <returns>
        /// 	<c>true</c> if the specified connection identifier has connection; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasConnection(this IConnectionList connList, Guid connectionId)
        {
            // Only checks that at least one connection with this ID exists. Duplicates are not
            // distinguished.
            return (from c in connList.ConnectionList where c.ConnectionId == connectionId select c).FirstOrDefault() != null;
        }

        /// <summary>
        /// Retrieves a connection from the list, by its connection ID.
        /// </summary>
        /// <param name="connList">The conn list.</param>
        /// <param name="id">The connection ID.</param>
        public static StepConnection GetConnection(this IConnectionList connList, Guid id)
        {
            // Returns null when no connection has this ID. If several share it, the first in list
            // order is returned.
            return (from c in connList.ConnectionList where c.ConnectionId == id select c).FirstOrDefault();
        }

        /// <summary>
        /// Removes the connection from the list, by using the connection identifier.
        /// </summary>
        /// <param name="connList">The connection list.</param>
        /// <param name="connectionId">The connection identifier.</param>
        public static void RemoveConnection(this IConnectionList connList, Guid connectionId)
        {
            var connection = (from c in connList.ConnectionList where c.ConnectionId == connectionId select c).FirstOrDefault();

            // An unknown ID is ignored without error. Only the first match is removed, so
            // duplicates with the same ID remain.
            if (connection != null)
                connList.ConnectionList.Remove(connection);
        }

        /// <summary>
        /// Removes the connection from the connection list.
        /// </summary>
        /// <param name="connList">The connection list.</param>
        /// <param name="sinkStep">The sink step.</param>
        /// <param name="connectionType">The connection type.</param>
        /// <exception cref="ArgumentNullException">sinkStep</exception>
        public static void RemoveConnection(this IConnectionList connList, IProcedureStep sinkStep, string connectionType = null)
        {
            if (sinkStep == null)
            {
                throw new ArgumentNullException("sinkStep");
            }

            // ToList copies the matches first, because removing from ConnectionList while the
            // query still enumerates it would fail. A null connectionType matches every type, so
            // all connections to the sink step are removed.
            var removeThese = (from c in connList.ConnectionList
                               where c.SinkConnection == sinkStep.ID
                               && (connectionType == null || connectionType == c.ConnectionType)
                               select c).ToList();

            foreach (var c in removeThese)
            {
                connList.ConnectionList.Remove(c);
            }
        }

        /// <summary>
        /// Adds the connection to the list.
        /// </summary>
        /// <param name="connList">The connection list.</param>
        /// <param name="connection">The connection.</param>
        /// <exception cref="ArgumentNullException">connection</exception>
        public static void AddConnection(this IConnectionList connList, StepConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            connList.ConnectionList.Add(connection);
        }

        /// <summary>
        /// Adds the connection.
        /// </summary>
        /// <param name="connList">The connection list.</param>
        /// <param name="sinkStep">The sink step.</param>
        /// <param name="connectionId">The connection identifier.</param>
        /// <param name="connType">Type of the conn.</param>
        /// <exception cref="System.ArgumentException">ConnectionId cannot be Guid.Empty</exception>
        public static StepConnection AddConnection(this IConnectionList connList, IProcedureStep sinkStep, Guid connectionId, string connType = "")
        {
            if (sinkStep == null)
            {
                throw new System.ArgumentNullException("sinkStep");
            }

            // Guid.Empty is rejected so every added connection gets a real identifier to look it
            // up and remove it by.
            if (connectionId == System.Guid.Empty) throw new System.ArgumentException("connectionId cannot be Guid.Empty");

            // The count is checked before the new connection exists, so a list already holding
            // MaxConnections entries rejects the add. For example, with MaxConnections 3 and
            // ConnectionCount 3, 3 + 1 > 3 throws. Nothing is added when this throws.
            if (connList.ConnectionCount + 1 > connList.MaxConnections)
            {
                throw new MaxConnectionsReachedException();
            }

            // The source is always this list's own ID and the sink is the target step's ID. A
            // duplicate connectionId is not checked here, so the same ID can be added twice.
            StepConnection conn = new StepConnection(connectionId) 
            { 
                SinkConnection = sinkStep.ID,
                SourceConnection = connList.ID,
                ConnectionType = connType 
            };

            // Goes through the single-connection overload, so both add paths share its null check
            // and the same insertion into ConnectionList.
            AddConnection(connList, conn);

            return conn;
        }
    }
}
