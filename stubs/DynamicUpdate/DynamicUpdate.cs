// Stand-in for the DynamicUpdate data library (SQL Server access): runs the program's SQL on PostgreSQL
// through Npgsql. It rewrites only the T-SQL forms the program's SQL uses; stubs/sqlserver.sql supplies
// the SQL Server built-in functions.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace DynamicUpdate
{
    public class DynamicUpdate
    {
        public static string ConnStr;

        public DataSet GetData(string table, string sql, params object[] values)
        {
            DataSet ds = new DataSet();
            using (var conn = Open())
            using (var cmd = Command(conn, sql, values))
            using (var adapter = new NpgsqlDataAdapter(cmd))
            {
                adapter.Fill(ds, table);
            }
            return ds;
        }

        public int ExecSQL(string sql, params object[] values)
        {
            using (var conn = Open())
            using (var cmd = Command(conn, sql, values))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public int[] ExecSQL(string[] sqls, object[][] values)
        {
            int[] result = new int[sqls.Length];
            using (var conn = Open())
            using (var tran = conn.BeginTransaction())
            {
                for (int i = 0; i < sqls.Length; i++)
                {
                    using (var cmd = Command(conn, sqls[i], values[i]))
                    {
                        cmd.Transaction = tran;
                        result[i] = cmd.ExecuteNonQuery();
                    }
                }
                tran.Commit();
            }
            return result;
        }

        public int ExecProc(string name, params object[] values)
        {
            string marks = string.Join(",", Array.ConvertAll(values, v => "?"));
            return ExecSQL("exec " + name + " " + marks, values);
        }

        private static NpgsqlConnection Open()
        {
            var conn = new NpgsqlConnection(ConnStr);
            conn.Open();
            return conn;
        }

        private static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] values)
        {
            var cmd = new NpgsqlCommand(Rewrite(sql), conn);
            for (int i = 0; i < values.Length; i++)
            {
                object v = values[i];
                var p = new NpgsqlParameter("p" + i, v ?? DBNull.Value);
                // Strings go untyped so that the server takes the type of the column they meet.
                if (v == null || v is string)
                    p.NpgsqlDbType = NpgsqlDbType.Unknown;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        /// <summary>Rewrites the T-SQL forms the program uses into PostgreSQL.</summary>
        public static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"\[([^\]]+)\]", "$1");
            Match m = Regex.Match(sql, @"^\s*(?:exec\s+(\w+)|(\w+)(?=\s+\?))\s*(.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
                sql = "select * from " + m.Groups[1].Value + m.Groups[2].Value + "(" + m.Groups[3].Value + ")";
            sql = Regex.Replace(sql, @"^\s*delete\s+(?!from\s)(\S+)\s+where\b", "delete from $1 where", RegexOptions.IgnoreCase);
            m = Regex.Match(sql, @"\btop\s+(\d+)\s", RegexOptions.IgnoreCase);
            if (m.Success)
                sql = sql.Remove(m.Index, m.Length) + " limit " + m.Groups[1].Value;
            sql = Regex.Replace(sql, @"\bdateadd\s*\(\s*second\s*,", "dateadd('second',", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^\s*update\s+(\w+)\s+set\s+(.*?)\s+from\s+(\S+)\s+\1\s+where\b", "update $3 $1 set $2 where", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return Parameters(sql);
        }

        // ? outside quoted text becomes @p0, @p1, ...
        private static string Parameters(string sql)
        {
            var sb = new StringBuilder();
            bool quoted = false;
            int n = 0;
            foreach (char c in sql)
            {
                if (c == '\'')
                    quoted = !quoted;
                if (c == '?' && !quoted)
                    sb.Append("@p").Append(n++);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
