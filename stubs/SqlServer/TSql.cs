// Part of the SQL Server stand-in: turns the T-SQL that the project sends into PostgreSQL. Only
// what those statements need: bracketed names, @parameters (case-insensitive, as in T-SQL),
// COUNT as an int, a batch that is only a procedure's name, and procedure calls with named
// parameters, which become calls of the PostgreSQL function of the same name.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    public static class TSql
    {
        static readonly Regex ProcedureName = new Regex(@"^\s*((\[[^\]]+\]|\w+)(\.(\[[^\]]+\]|\w+))?)\s*;?\s*$");

        /// <summary>
        /// Each @name in the statement becomes the positional placeholder of the parameter of that
        /// name; parameters the statement does not name are dropped from the list.
        /// </summary>
        public static string ToPostgreSql(string statement, List<Parameter> parameters)
        {
            Match procedure = ProcedureName.Match(statement);
            if (procedure.Success && !Regex.IsMatch(procedure.Groups[1].Value, @"^(BEGIN|COMMIT|ROLLBACK)$", RegexOptions.IgnoreCase))
            {
                // As on SQL Server, a batch that is only a name runs that procedure.
                parameters?.Clear();
                return ProcedureCall(procedure.Groups[1].Value, new List<Parameter>());
            }

            List<Parameter> used = new List<Parameter>();
            StringBuilder sql = new StringBuilder();
            for (int i = 0; i < statement.Length; i++)
            {
                char c = statement[i];
                if (c == '\'')
                {
                    int end = statement.IndexOf('\'', i + 1);
                    while (end >= 0 && end + 1 < statement.Length && statement[end + 1] == '\'') end = statement.IndexOf('\'', end + 2);
                    if (end < 0) end = statement.Length - 1;
                    sql.Append(statement, i, end - i + 1);
                    i = end;
                }
                else if (c == '[')
                {
                    int end = statement.IndexOf(']', i);
                    sql.Append(statement, i + 1, end - i - 1);
                    i = end;
                }
                else if (c == '@')
                {
                    int end = i + 1;
                    while (end < statement.Length && (char.IsLetterOrDigit(statement[end]) || statement[end] == '_')) end++;
                    string name = statement.Substring(i, end - i);
                    int index = used.FindIndex(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                    if (index < 0)
                    {
                        Parameter parameter = parameters?.Find(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                        if (parameter == null) throw new FormatException("Must declare the scalar variable \"" + name + "\".");
                        used.Add(parameter);
                        index = used.Count - 1;
                    }
                    sql.Append('$').Append(index + 1);
                    i = end - 1;
                }
                else
                {
                    sql.Append(c);
                }
            }
            if (parameters != null)
            {
                parameters.Clear();
                parameters.AddRange(used);
            }
            // COUNT is an int in T-SQL and a bigint in PostgreSQL.
            return Regex.Replace(sql.ToString(), @"\bCOUNT\s*\(([^()]*)\)", "CAST(COUNT($1) AS int)", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A procedure call with named parameters; a parameter left out takes the function's
        /// default.
        /// </summary>
        public static string ProcedureCall(string procedure, List<Parameter> parameters)
        {
            StringBuilder sql = new StringBuilder("SELECT * FROM ").Append(procedure.Replace("[", "").Replace("]", "")).Append('(');
            for (int i = 0; i < parameters.Count; i++)
            {
                if (i > 0) sql.Append(", ");
                sql.Append('"').Append(parameters[i].Name.TrimStart('@').ToLowerInvariant()).Append("\" => $").Append(i + 1);
            }
            return sql.Append(')').ToString();
        }
    }
}
