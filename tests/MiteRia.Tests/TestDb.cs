using System;
using System.IO;
using MySql.Data.MySqlClient;

namespace MiteRia.Tests
{
    /// <summary>
    /// A fresh catalogue database made from the shipped schema (CatalogosSAT.sql, copied to the
    /// output), named after the test class. The server part of the connection string comes from
    /// MITERIA_TEST_DB. Tests insert the catalogue rows they need with Exec.
    /// </summary>
    public sealed class TestDb
    {
        public string ConnectionString;

        public static TestDb Create(string name)
        {
            string server = Environment.GetEnvironmentVariable("MITERIA_TEST_DB");
            if (string.IsNullOrEmpty(server))
                server = "Server=127.0.0.1;Port=3306;Uid=miteria;Pwd=miteria;SslMode=None;AllowPublicKeyRetrieval=true";
            string db = "miteria_" + name.ToLowerInvariant();
            using (var cn = new MySqlConnection(server))
            {
                cn.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS `" + db + "`; CREATE DATABASE `" + db + "` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;", cn).ExecuteNonQuery();
            }
            var t = new TestDb { ConnectionString = server.TrimEnd(';') + ";Database=" + db + ";CharSet=utf8mb4" };
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CatalogosSAT.sql"));
            t.Exec(schema);
            return t;
        }

        /// <summary>Runs SQL whose '?' markers take the values in order.</summary>
        public TestDb Exec(string sql, params object[] values)
        {
            using (var cn = new MySqlConnection(ConnectionString))
            {
                cn.Open();
                var cmd = new MySqlCommand(sql, cn);
                foreach (object v in values) cmd.Parameters.Add(new MySqlParameter("", v));
                cmd.ExecuteNonQuery();
            }
            return this;
        }
    }
}
