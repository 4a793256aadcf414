// Stand-in for SQL Server (it can't run here): the instance described by a plain XML data file,
// and each statement the program sends, recognised by what it reads and answered by applying
// that statement's own filters, grouping, ordering and parameters to the data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SqlServerStandIn
{
    public enum SqlType { TinyInt, SmallInt, Int, BigInt, Bit, Float, DateTime, NVarChar }

    public class Column
    {
        public Column(string name, SqlType type) { Name = name; Type = type; }

        public string Name { get; private set; }
        public SqlType Type { get; private set; }

        public byte TdsType
        {
            get
            {
                switch (Type)
                {
                    case SqlType.Bit: return 0x68;
                    case SqlType.Float: return 0x6D;
                    case SqlType.DateTime: return 0x6F;
                    case SqlType.NVarChar: return 0xE7;
                    default: return 0x26;
                }
            }
        }

        public byte Size
        {
            get
            {
                switch (Type)
                {
                    case SqlType.TinyInt: case SqlType.Bit: return 1;
                    case SqlType.SmallInt: return 2;
                    case SqlType.Int: return 4;
                    default: return 8;
                }
            }
        }

        /// <summary>The attribute's text in this column's type; a missing attribute is NULL.</summary>
        public object Read(XElement element, string attribute)
        {
            XAttribute a = element == null ? null : element.Attribute(attribute);
            if (a == null) return null;
            string v = a.Value;
            CultureInfo c = CultureInfo.InvariantCulture;
            switch (Type)
            {
                case SqlType.TinyInt: return byte.Parse(v, c);
                case SqlType.SmallInt: return short.Parse(v, c);
                case SqlType.Int: return int.Parse(v, c);
                case SqlType.BigInt: return long.Parse(v, c);
                case SqlType.Bit: return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase);
                case SqlType.Float: return double.Parse(v, c);
                case SqlType.DateTime: return DateTime.Parse(v, c);
                default: return v;
            }
        }
    }

    public class Result
    {
        public Result(params Column[] columns) { Columns = columns.ToList(); Rows = new List<object[]>(); }

        public List<Column> Columns { get; private set; }
        public List<object[]> Rows { get; private set; }
    }

    public class Instance
    {
        const SqlType I = SqlType.Int, TI = SqlType.TinyInt, BI = SqlType.BigInt, B = SqlType.Bit, F = SqlType.Float, D = SqlType.DateTime, N = SqlType.NVarChar;

        static readonly Dictionary<string, SqlType> DatabaseColumns = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase)
        {
            { "database_id", I }, { "name", N }, { "create_date", D }, { "compatibility_level", TI }, { "collation_name", N },
            { "user_access", TI }, { "user_access_desc", N }, { "is_read_only", B }, { "is_in_standby", B }, { "is_auto_close_on", B },
            { "is_auto_shrink_on", B }, { "state", TI }, { "state_desc", N }, { "snapshot_isolation_state", TI },
            { "snapshot_isolation_state_desc", N }, { "recovery_model", TI }, { "recovery_model_desc", N },
            { "is_auto_create_stats_on", B }, { "is_auto_update_stats_on", B }, { "is_fulltext_enabled", B }
        };

        // The sys.indexes columns that "SELECT i.*" gives.
        static readonly Column[] IndexColumns =
        {
            new Column("object_id", I), new Column("name", N), new Column("index_id", I), new Column("type", TI),
            new Column("type_desc", N), new Column("is_unique", B), new Column("is_primary_key", B),
            new Column("fill_factor", TI), new Column("is_disabled", B)
        };

        readonly XElement root;

        Instance(XElement root) { this.root = root; }

        public static Instance Load(string file) { return new Instance(XElement.Load(file)); }

        public XElement Database(string name)
        {
            return root.Elements("database").FirstOrDefault(d => string.Equals((string)d.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Each statement is recognised only by a fragment of its text and answered from the data
        /// file, so any other statement throws NotSupportedException, where SQL Server would parse
        /// and run any valid statement.
        /// </summary>
        public Result Execute(string sql, Dictionary<string, object> parameters, string database)
        {
            XElement db = Database(database);
            if (sql.Contains("SERVERPROPERTY('BuildClrVersion')")) return ServerProperties();
            if (sql.Contains("sys.sysprocesses where spid=1")) return ServerCounters();
            if (sql.Contains("FROM sys.databases")) return Databases(sql, parameters);
            if (sql.Contains("dm_db_index_physical_stats")) return FragmentedIndexes(sql, db);
            if (sql.Contains("sys.dm_db_index_usage_stats d")) return UnusedIndexes(db);
            if (sql.Contains("sys.dm_db_missing_index_details")) return MissingIndexes(parameters);
            if (sql.Contains("sys.dm_exec_query_stats")) return QueryInputsOutputs();
            if (sql.Contains("sys.dm_io_virtual_file_stats")) return FileUsages();
            if (sql.Contains("sys.database_files f")) return FileGroups(db);
            throw new NotSupportedException("The SQL Server stand-in does not know this statement: " + sql.Trim());
        }

        static object[] Row(XElement element, IEnumerable<Column> columns)
        {
            return columns.Select(c => c.Read(element, c.Name)).ToArray();
        }

        static long Long(XElement e, string attribute) { return (long?)e.Attribute(attribute) ?? 0; }

        Result ServerProperties()
        {
            Result result = new Result(new Column("BuildClrVersionString", N), new Column("ServerName", N), new Column("Collation", N),
                new Column("Edition", N), new Column("EngineEdition", I), new Column("IsCaseSensitive", B), new Column("IsClustered", B),
                new Column("IsFullTextInstalled", B), new Column("IsSingleUser", B), new Column("MaxPrecision", TI), new Column("NetName", N),
                new Column("ProductLevel", N), new Column("ResourceLastUpdateDateTime", D), new Column("ResourceVersionString", N),
                new Column("VersionString", N));
            result.Rows.Add(Row(root.Element("server"), result.Columns));
            return result;
        }

        /// <summary>The plain column list between SELECT and FROM, filtered on @GetSystemDatabases and ordered by name.</summary>
        Result Databases(string sql, Dictionary<string, object> parameters)
        {
            string list = Regex.Match(sql, @"SELECT(.*?)FROM sys\.databases", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value;
            // Each name between SELECT and FROM must be a key of DatabaseColumns; an alias, an
            // expression or any other column throws KeyNotFoundException, unlike SQL Server, which
            // accepts them.
            Result result = new Result(list.Split(',').Select(c => c.Trim()).Select(c => new Column(c, DatabaseColumns[c])).ToArray());
            // The parameter must arrive as a bit, since unboxing another type to bool throws,
            // where SQL Server converts a compatible parameter; without it only databases with
            // database_id above 4 are listed.
            bool system = parameters.ContainsKey("GetSystemDatabases") && (bool)parameters["GetSystemDatabases"];
            foreach (XElement d in root.Elements("database").Where(d => system || (int)d.Attribute("database_id") > 4).OrderBy(d => (string)d.Attribute("name")))
                result.Rows.Add(Row(d, result.Columns));
            return result;
        }

        IEnumerable<XElement> Indexes(XElement db)
        {
            return db.Elements("table").SelectMany(t => t.Elements("index"));
        }

        object[] IndexRow(XElement index, IEnumerable<Column> columns)
        {
            XElement table = index.Parent;
            return columns.Select(c =>
            {
                if (c.Name.Equals("object_name", StringComparison.OrdinalIgnoreCase)) return (object)((string)table.Attribute("schema") + "." + (string)table.Attribute("name"));
                if (c.Name == "object_id") return (int)table.Attribute("object_id");
                if (c.Name == "pad_index") return c.Read(index, "is_padded") ?? false;
                if (c.Name == "is_full_text_key") return c.Read(index, "is_full_text_key") ?? false;
                if (c.Name == "index_type_desc") return c.Read(index, "type_desc");
                if (c.Name == "index_columns") return c.Read(index, "columns");
                if (c.Name == "size") return (int)(8 * Long(index, "reserved") / 1024);
                return c.Read(index.Element("usage"), c.Name) ?? c.Read(index, c.Name);
            }).ToArray();
        }

        /// <summary>
        /// The used indexes with data pages, the TOP count of them by size then rows, then those of
        /// more than two pages, not heaps, strictly above the threshold, most fragmented first.
        /// </summary>
        Result FragmentedIndexes(string sql, XElement db)
        {
            // TOP and the fragmentation threshold are read as literal digits from the statement
            // text, so a parameter or a decimal in their place makes the parse throw, where SQL
            // Server would accept either.
            int top = int.Parse(Regex.Match(sql, @"SELECT top (\d+)", RegexOptions.IgnoreCase).Groups[1].Value);
            double threshold = double.Parse(Regex.Match(sql, @"\[avg_fragmentation_in_percent\] > (\d+)").Groups[1].Value, CultureInfo.InvariantCulture);
            Result result = new Result(new[] { new Column("object_name", N) }.Concat(IndexColumns).Concat(new[]
            {
                new Column("pad_index", B), new Column("is_full_text_key", B), new Column("index_type_desc", N),
                new Column("avg_fragmentation_in_percent", F), new Column("size", I), new Column("rows", I), new Column("page_count", BI),
                new Column("user_seeks", BI), new Column("user_scans", BI), new Column("last_user_seek", D), new Column("last_user_scan", D),
                new Column("last_user_update", D)
            }).ToArray());
            IEnumerable<XElement> used = Indexes(db).Where(i => i.Element("usage") != null && Long(i, "dpages") > 0)
                .OrderByDescending(i => 8 * Long(i, "reserved") / 1024).ThenByDescending(i => Long(i, "rows")).Take(top);
            foreach (XElement index in used.Where(i => Long(i, "page_count") > 2 && Long(i, "index_id") > 0 && (double)i.Attribute("avg_fragmentation_in_percent") > threshold)
                .OrderByDescending(i => (double)i.Attribute("avg_fragmentation_in_percent")))
                result.Rows.Add(IndexRow(index, result.Columns));
            return result;
        }

        /// <summary>The indexes with no usage row that are neither heaps nor clustered, by object name.</summary>
        Result UnusedIndexes(XElement db)
        {
            Result result = new Result(new[] { new Column("object_Name", N) }.Concat(IndexColumns)
                .Concat(new[] { new Column("index_columns", N), new Column("pad_index", B), new Column("is_full_text_key", B) }).ToArray());
            foreach (XElement index in Indexes(db).Where(i => i.Element("usage") == null)
                .Where(i => !new[] { "heap", "clustered" }.Contains(((string)i.Attribute("type_desc")).ToLowerInvariant()))
                .OrderBy(i => (string)i.Parent.Attribute("schema") + "." + (string)i.Parent.Attribute("name"), StringComparer.OrdinalIgnoreCase))
                result.Rows.Add(IndexRow(index, result.Columns));
            return result;
        }

        /// <summary>The missing-index suggestions of database @DatabaseId, lowest impact first.</summary>
        Result MissingIndexes(Dictionary<string, object> parameters)
        {
            Result result = new Result(new Column("database_schema_table", N), new Column("indexed_columns", N), new Column("included_columns", N),
                new Column("potential_user_seeks", BI), new Column("potential_last_user_seek", D), new Column("potential_user_scans", BI),
                new Column("potential_last_user_scan", D), new Column("potential_impact", BI), new Column("potential_reduced_avg_user_cost", F),
                new Column("potential_pct_gain_user_impact", F));
            // @DatabaseId must arrive as a smallint, because unboxing an int or bigint to short
            // throws InvalidCastException, where SQL Server converts the value.
            short databaseId = (short)parameters["DatabaseId"];
            var rows = root.Elements("missingIndex").Where(m => (short)(int)m.Attribute("database_id") == databaseId).Select(m =>
            {
                string equality = (string)m.Attribute("equality_columns"), inequality = (string)m.Attribute("inequality_columns");
                double cost = (double)m.Attribute("avg_total_user_cost"), impact = (double)m.Attribute("avg_user_impact");
                return new object[]
                {
                    (string)m.Attribute("statement"), (equality == null ? "" : equality + ", ") + (inequality ?? ""), (string)m.Attribute("included_columns"),
                    Long(m, "user_seeks"), result.Columns[4].Read(m, "last_user_seek"), Long(m, "user_scans"), result.Columns[6].Read(m, "last_user_scan"),
                    (long)(cost * impact * (Long(m, "user_scans") + Long(m, "user_seeks"))), cost, impact
                };
            });
            result.Rows.AddRange(rows.OrderBy(r => (long)r[7]));
            return result;
        }

        /// <summary>
        /// The login time of spid 1, running user sessions, active transactions, the last matching
        /// value of each counter and the databases in state 0.
        /// </summary>
        Result ServerCounters()
        {
            Result result = new Result(new Column("ActiveSessionsCount", I), new Column("ActiveTransactionCount", I), new Column("TotalServerMemory", I),
                new Column("UserConnections", I), new Column("LogicalConnections", I), new Column("DatabasesCount", I), new Column("LoginUpTime", D));
            Func<string, object> counter = name => root.Elements("counter").Where(c => ((string)c.Attribute("counter_name")).Contains(name))
                .Select(c => (object)(int)c.Attribute("cntr_value")).LastOrDefault();
            result.Rows.Add(new object[]
            {
                root.Elements("session").Where(s => (string)s.Attribute("is_user_process") == "1" && (string)s.Attribute("status") == "running")
                    .Select(s => (int)s.Attribute("session_id")).Distinct().Count(),
                root.Elements("transaction").Count(t => (int)t.Attribute("transaction_state") == 2
                    || ((int?)t.Attribute("transaction_type") == 4 && (int?)t.Attribute("dtc_state") == 1)),
                counter("Total Server Memory (KB)"), counter("User Connections"), counter("Logical Connections"),
                root.Elements("database").Count(d => (int)d.Attribute("state") == 0),
                result.Columns[6].Read(root, "spid1_login_time")
            });
            return result;
        }

        /// <summary>Query statistics summed per database name ('Adhoc Queries' without one), highest I/O first.</summary>
        Result QueryInputsOutputs()
        {
            Result result = new Result(new Column("dbname", N), new Column("total_logical_reads", BI), new Column("total_logical_writes", BI), new Column("total_io", BI));
            var groups = root.Elements("queryStat").GroupBy(q =>
            {
                XElement db = root.Elements("database").FirstOrDefault(d => (string)d.Attribute("database_id") == (string)q.Attribute("dbid"));
                return db == null ? "Adhoc Queries" : (string)db.Attribute("name");
            });
            result.Rows.AddRange(groups.Select(g => new object[]
            {
                g.Key, g.Sum(q => Long(q, "total_logical_reads")), g.Sum(q => Long(q, "total_logical_writes")),
                g.Sum(q => Long(q, "total_logical_reads") + Long(q, "total_logical_writes"))
            }).OrderByDescending(r => (long)r[3]));
            return result;
        }

        /// <summary>
        /// Per database above id 4, the I/O of its files but the log files, by database name.
        /// </summary>
        Result FileUsages()
        {
            Result result = new Result(new Column("EllapsedTimeMs", I), new Column("DatabaseName", N), new Column("DatabaseId", I), new Column("ReadsMo", F),
                new Column("Reads", BI), new Column("WritesMo", F), new Column("Writes", BI), new Column("TotalIoMo", F), new Column("TotalIo", BI));
            const double OneMo = 1024 * 1024;
            foreach (XElement db in root.Elements("database").Where(d => (int)d.Attribute("database_id") > 4).OrderBy(d => (string)d.Attribute("name")))
            {
                List<XElement> files = db.Descendants("file").Where(f => (int)f.Attribute("type") != 1).ToList();
                if (files.Count == 0) continue;
                result.Rows.Add(new object[]
                {
                    (int?)root.Attribute("sample_ms") ?? 0, (string)db.Attribute("name"), (int)db.Attribute("database_id"),
                    files.Sum(f => Long(f, "num_of_bytes_read") / OneMo), files.Sum(f => Long(f, "num_of_reads")),
                    files.Sum(f => Long(f, "num_of_bytes_written") / OneMo), files.Sum(f => Long(f, "num_of_writes")),
                    files.Sum(f => Long(f, "num_of_bytes_read") + Long(f, "num_of_bytes_written")) / OneMo,
                    files.Sum(f => Long(f, "num_of_writes") + Long(f, "num_of_reads"))
                });
            }
            return result;
        }

        /// <summary>The session database's file groups: file count, size, used and free space in MB (pages / 128).</summary>
        Result FileGroups(XElement db)
        {
            Result result = new Result(new Column("FgName", N), new Column("NbFiles", I), new Column("CurrentSizeMB", F), new Column("SpaceUsed", F), new Column("FreeSpaceMB", F));
            foreach (var group in db.Elements("filegroup").GroupBy(g => (string)g.Attribute("name")))
            {
                List<XElement> files = group.SelectMany(g => g.Elements("file")).ToList();
                if (files.Count == 0) continue;
                result.Rows.Add(new object[]
                {
                    group.Key, files.Count, files.Sum(f => Long(f, "size") / 128.0), files.Sum(f => Long(f, "space_used") / 128.0),
                    files.Sum(f => Long(f, "size") / 128.0 - Long(f, "space_used") / 128.0)
                });
            }
            return result;
        }
    }
}
