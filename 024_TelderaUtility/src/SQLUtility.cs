namespace Teldera.Utility {
    using System;
    using System.Data;

    /// <summary>
    ///     ADO.NET helpers.
    /// </summary>
    public static class SQLUtility {

        /// <summary>
        ///     Adds a parameter to the command. A null name adds a positional ("?") parameter.
        /// </summary>
        public static IDbDataParameter AddParameter(IDbCommand command, string name, object value, DbType type) {
            ArgumentValidator.ValidateNotNull(command, "command");
            IDbDataParameter parameter = command.CreateParameter();
            if (name != null) {
                parameter.ParameterName = name;
            }
            parameter.DbType = type;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
            return parameter;
        }
    }
}
