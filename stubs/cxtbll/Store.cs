// Stand-in for the database behind the cxtbll middle tier (NOT the real SQL Server database).
// One in-memory DataSet per process, loaded on first use from cxtbll.xml (a DataSet XML with inline
// schema) that is copied beside this assembly. Holds the generic engine: argument-string parser (the
// T-SQL argument lists the code builds), value conversion, table queries, a small SELECT/WHERE
// evaluator, recordset creation and the generic save of a recordset's added/changed/deleted rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ADODB;

namespace cxtbll
{
  /// <summary>One argument of a procedure call: Name is null for a positional value, Value is null for NULL.</summary>
  internal class Arg
  {
    public string Name, Value;
  }

  internal static class Store
  {
    public static readonly object Lock = new object();
    private static DataSet db;

    public static DataSet Db
    {
      get
      {
        lock (Lock)
        {
          if (db == null)
          {
            string path = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "cxtbll.xml");
            var ds = new DataSet("cxtbll") { Locale = CultureInfo.InvariantCulture };
            ds.ReadXml(path, XmlReadMode.ReadSchema);
            ds.AcceptChanges();
            db = ds;
          }
          return db;
        }
      }
    }

    // Views and other names the code uses for store tables.
    private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
      { "vw_getCXTTimeZoneBias", "tblTimeZoneBias" },
    };

    public static DataTable T(string name)
    {
      string n = (name ?? "").Trim().Trim('[', ']');
      if (n.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) n = n.Substring(4);
      if (Aliases.TryGetValue(n, out string real)) n = real;
      DataTable t = Db.Tables.Contains(n) ? Db.Tables[n] : null;
      if (t == null) throw new InvalidOperationException("Invalid object name '" + name + "'.");
      return t;
    }

    // ---------------------------------------------------------------- argument strings (host-contract A.2)

    public static List<Arg> ParseArgs(string s)
    {
      var list = new List<Arg>();
      s = s ?? "";
      int i = 0;
      while (i < s.Length)
      {
        while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',')) i++;
        if (i >= s.Length) break;
        var a = new Arg();
        if (s[i] == '@')
        {
          int st = ++i;
          while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
          a.Name = s.Substring(st, i - st);
          while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
          if (i < s.Length && s[i] == '=') i++;
          else throw new FormatException("Expected '=' after @" + a.Name + " in: " + s);
          while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }
        if (i < s.Length && (s[i] == 'N' || s[i] == 'n') && i + 1 < s.Length && s[i + 1] == '\'') i++;
        if (i < s.Length && s[i] == '\'')
        {
          var sb = new StringBuilder();
          i++;
          while (true)
          {
            if (i >= s.Length) throw new FormatException("Unclosed quotation mark in: " + s);
            if (s[i] == '\'')
            {
              if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
              i++;
              break;
            }
            sb.Append(s[i++]);
          }
          a.Value = sb.ToString();
        }
        else
        {
          int st = i;
          while (i < s.Length && s[i] != ',') i++;
          string v = s.Substring(st, i - st).Trim();
          a.Value = v.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null : v;
        }
        list.Add(a);
      }
      return list;
    }

    // ---------------------------------------------------------------- values

    public static DateTime ParseDate(string s)
    {
      string[] exact = { "MM/dd/yyyy HH:mm", "MM/dd/yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss" };
      if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime d)) return d;
      if (DateTime.TryParseExact(s, exact, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
      return DateTime.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>Converts a value (often text from an argument string) to a column type, as the SQL Server provider would.</summary>
    public static object ToType(object v, Type t)
    {
      if (v == null || v is DBNull) return DBNull.Value;
      if (t == typeof(string)) return v is DateTime dt ? dt.ToString(CultureInfo.CurrentCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
      if (v is string s)
      {
        s = s.Trim();
        if (s.Length == 0 || s.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return DBNull.Value;
        if (t == typeof(bool))
        {
          if (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "-1") return true;
          if (s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
          throw new FormatException("Conversion failed when converting the value '" + s + "' to data type bit.");
        }
        if (t == typeof(DateTime)) return ParseDate(s);
        if (!decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal n)
            && !decimal.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out n))
          throw new FormatException("Error converting '" + s + "' to " + t.Name + ".");
        if (t == typeof(decimal)) return n;
        if (t == typeof(double)) return (double)n;
        return Convert.ChangeType(Math.Round(n), t, CultureInfo.InvariantCulture);
      }
      if (t == typeof(bool) && !(v is bool)) return Convert.ToDecimal(v) != 0;
      return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
    }

    /// <summary>SQL equality of a stored value with a given one (text compared case-insensitively, trailing blanks ignored).</summary>
    public static bool SameValue(object stored, object given, Type t)
    {
      object g;
      try { g = ToType(given, t); } catch { return false; }
      if (stored is DBNull || g is DBNull) return false;
      if (t == typeof(string)) return string.Equals(((string)stored).TrimEnd(), ((string)g).TrimEnd(), StringComparison.OrdinalIgnoreCase);
      return stored.Equals(g);
    }

    public static int Compare(object stored, object given, Type t)
    {
      object g = ToType(given, t);
      if (t == typeof(string)) return string.Compare(((string)stored).TrimEnd(), ((string)g).TrimEnd(), StringComparison.OrdinalIgnoreCase);
      return ((IComparable)stored).CompareTo(g);
    }

    // ---------------------------------------------------------------- queries and recordsets

    public static IEnumerable<DataRow> Live(DataTable t) => t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted);

    public static IEnumerable<DataRow> Where(DataTable t, string column, object value)
    {
      DataColumn c = t.Columns[column];
      return Live(t).Where(r => SameValue(r[c], value, c.DataType));
    }

    public static DataRow One(DataTable t, string column, object value) => Where(t, column, value).FirstOrDefault();

    /// <summary>A recordset over copies of the given rows of a store table (optionally only some columns).</summary>
    public static Recordset Rs(DataTable store, IEnumerable<DataRow> rows, IList<string> columns = null)
    {
      DataTable t = store.Clone();
      t.TableName = store.TableName;
      Loosen(t);
      if (columns != null)
      {
        foreach (DataColumn c in store.Columns)
          if (!columns.Any(x => x.Equals(c.ColumnName, StringComparison.OrdinalIgnoreCase))) t.Columns.Remove(c.ColumnName);
        foreach (string x in columns)
          if (!t.Columns.Contains(x)) throw new InvalidOperationException("Invalid column name '" + x + "'.");
      }
      foreach (DataRow r in rows.ToList())
      {
        DataRow n = t.NewRow();
        foreach (DataColumn c in t.Columns) n[c] = r[c.ColumnName];
        t.Rows.Add(n);
      }
      t.AcceptChanges();
      return new RecordsetClass(t);
    }

    /// <summary>A read-only answer that is not a store table: one row of the given name/value pairs.</summary>
    public static Recordset Answer(params object[] nameValues)
    {
      var t = new DataTable("") { Locale = CultureInfo.InvariantCulture };
      var values = new List<object>();
      for (int i = 0; i < nameValues.Length; i += 2)
      {
        object v = nameValues[i + 1];
        t.Columns.Add((string)nameValues[i], v == null || v is DBNull ? typeof(string) : v.GetType());
        values.Add(v ?? DBNull.Value);
      }
      t.Rows.Add(values.ToArray());
      t.AcceptChanges();
      return new RecordsetClass(t);
    }

    private static void Loosen(DataTable t)
    {
      t.PrimaryKey = new DataColumn[0];
      t.Constraints.Clear();
      foreach (DataColumn c in t.Columns) { c.AllowDBNull = true; c.ReadOnly = false; }
    }

    /// <summary>Rows of a table that match every named argument whose name (or mapped name) is a column.
    /// A NULL argument does not constrain. Map: argument name -> column ("" = ignore; a leading '>' = greater than;
    /// "#0" = the first positional argument).</summary>
    public static IEnumerable<DataRow> Match(DataTable t, List<Arg> args, Dictionary<string, string> map = null)
    {
      IEnumerable<DataRow> rows = Live(t);
      int pos = 0;
      foreach (Arg a in args)
      {
        string key = a.Name ?? "#" + pos++;
        string col = a.Name;
        if (map != null && map.TryGetValue(key, out string m)) col = m;
        if (string.IsNullOrEmpty(col) || a.Value == null) continue;
        bool greater = col.StartsWith(">");
        col = col.TrimStart('>');
        if (!t.Columns.Contains(col)) continue;
        DataColumn c = t.Columns[col];
        string v = a.Value;
        rows = greater
          ? rows.Where(r => !(r[c] is DBNull) && Compare(r[c], v, c.DataType) > 0)
          : rows.Where(r => SameValue(r[c], v, c.DataType));
      }
      return rows.ToList();
    }

    /// <summary>Sets the columns named by the arguments (except the skipped ones) on a row.</summary>
    public static void Assign(DataRow row, List<Arg> args, Dictionary<string, string> map = null, params string[] skip)
    {
      DataTable t = row.Table;
      foreach (Arg a in args)
      {
        if (a.Name == null || skip.Any(s => s.Equals(a.Name, StringComparison.OrdinalIgnoreCase))) continue;
        string col = a.Name;
        if (map != null && map.TryGetValue(a.Name, out string m)) col = m;
        if (string.IsNullOrEmpty(col) || !t.Columns.Contains(col)) continue;
        DataColumn c = t.Columns[col];
        row[c] = ToType(a.Value, c.DataType);
      }
    }

    public static void AutoKey(DataRow row)
    {
      DataTable t = row.Table;
      if (t.PrimaryKey.Length != 1) return;
      DataColumn k = t.PrimaryKey[0];
      if (!(row[k] is DBNull) || k.DataType == typeof(string)) return;
      decimal max = Live(t).Where(r => r != row && !(r[k] is DBNull)).Select(r => Convert.ToDecimal(r[k])).DefaultIfEmpty(0).Max();
      row[k] = Convert.ChangeType(max + 1, k.DataType);
    }

    public static long NextKey(string name)
    {
      lock (Lock)
      {
        DataTable t = T("tblKeys");
        DataRow r = One(t, "KeyName", name) ?? throw new InvalidOperationException("No key generator named " + name);
        long v = Convert.ToInt64(r["NextValue"]);
        r["NextValue"] = v + 1;
        t.AcceptChanges();
        return v;
      }
    }

    // ---------------------------------------------------------------- raw SELECT

    private static readonly Regex SelectRx = new Regex(@"^\s*SELECT\s+(?:TOP\s+(?<top>\d+)\s+)?(?<fields>.+?)\s+FROM\s+(?<table>[\w\.\[\]]+)(?:\s+WHERE\s+(?<where>.+))?\s*;?\s*$",
      RegexOptions.IgnoreCase | RegexOptions.Singleline);
    private static readonly Regex TermRx = new Regex(@"^\s*(?<l>[\w\.\[\]]+|'(?:[^']|'')*')\s*(?<op>=|<>|!=|<=|>=|<|>)\s*(?<r>'(?:[^']|'')*'|[-+\w\.]+)\s*$", RegexOptions.Singleline);

    public static bool IsSelect(string sql) => SelectRx.IsMatch(sql ?? "") && sql.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A SELECT with a JOIN, a second table, GROUP BY or ORDER BY does not match SelectRx and
    /// throws here, whereas SQL Server runs it.
    /// </summary>
    public static Recordset SelectSql(string sql)
    {
      Match m = SelectRx.Match(sql);
      if (!m.Success) throw new InvalidOperationException("Unsupported SQL: " + sql);
      int top = m.Groups["top"].Success ? int.Parse(m.Groups["top"].Value) : 0;
      return Select(m.Groups["table"].Value, m.Groups["fields"].Value, m.Groups["where"].Value, top);
    }

    /// <summary>SELECT TOP max fields FROM table WHERE constraints, for the constraint forms the code uses
    /// (column op literal, literal op literal, joined with AND).</summary>
    public static Recordset Select(string table, string fields, string where, int max)
    {
      lock (Lock)
      {
        DataTable t = T(table);
        IEnumerable<DataRow> rows = Live(t);
        // Only terms of the form column op literal or literal op literal, joined by AND, are
        // evaluated. OR, parentheses, IN, LIKE, BETWEEN, IS NULL and function calls fail TermRx
        // and throw here, whereas SQL Server evaluates them.
        foreach (string term in SplitAnd(where ?? ""))
        {
          Match m = TermRx.Match(term);
          if (!m.Success) throw new InvalidOperationException("Unsupported WHERE term: " + term);
          string l = m.Groups["l"].Value, op = m.Groups["op"].Value, r = Unquote(m.Groups["r"].Value);
          if (!t.Columns.Contains(l.Trim('[', ']')))
          {
            // Two non-numeric literals are compared ordinally and only as equal or not; any
            // unequal pair counts as greater. So 'a' < 'b' is false here, though SQL Server finds
            // it true.
            bool ok = Test(string.Compare(Unquote(l), r, StringComparison.Ordinal) == 0 ? 0 : 1, op);
            if (decimal.TryParse(Unquote(l), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal a)
                && decimal.TryParse(r, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal b)) ok = Test(a.CompareTo(b), op);
            if (!ok) rows = Enumerable.Empty<DataRow>();
            continue;
          }
          DataColumn c = t.Columns[l.Trim('[', ']')];
          bool isNull = m.Groups["r"].Value.Equals("NULL", StringComparison.OrdinalIgnoreCase);
          rows = rows.Where(row =>
          {
            if (row[c] is DBNull || isNull) return false;
            // Comparing a non-text column with '' matches no row in this stub. SQL Server instead
            // converts '' to 0 for a numeric column, so WHERE n = '' there returns the rows whose
            // n is 0.
            if (c.DataType != typeof(string) && r == "") return false;
            try { return Test(Compare(row[c], r, c.DataType), op); } catch { return false; }
          }).ToList();
        }
        if (max > 0) rows = rows.Take(max);
        string f = (fields ?? "").Trim();
        List<string> cols = f == "" || f == "*" ? null : f.Split(',').Select(x => x.Trim().Trim('[', ']')).ToList();
        return Rs(t, rows, cols);
      }
    }

    private static bool Test(int cmp, string op)
    {
      switch (op)
      {
        case "=": return cmp == 0;
        case "<>": case "!=": return cmp != 0;
        case "<": return cmp < 0;
        case ">": return cmp > 0;
        case "<=": return cmp <= 0;
        default: return cmp >= 0;
      }
    }

    private static string Unquote(string s) => s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'' ? s.Substring(1, s.Length - 2).Replace("''", "'") : s;

    private static IEnumerable<string> SplitAnd(string where)
    {
      var parts = new List<string>();
      var sb = new StringBuilder();
      bool q = false;
      for (int i = 0; i < where.Length; i++)
      {
        char ch = where[i];
        if (ch == '\'') q = !q;
        if (!q && i + 5 <= where.Length && string.Compare(where, i, " AND ", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
        {
          parts.Add(sb.ToString()); sb.Clear(); i += 4; continue;
        }
        sb.Append(ch);
      }
      parts.Add(sb.ToString());
      return parts.Where(p => p.Trim().Length > 0);
    }

    // ---------------------------------------------------------------- saves

    /// <summary>Writes each recordset's added, changed and deleted rows to the store table it came from,
    /// matching rows by that table's primary key; all or nothing.</summary>
    public static bool Save(IEnumerable<Recordset> recordsets)
    {
      lock (Lock)
      {
        var tables = recordsets.Where(r => r != null).Select(r => (r as RecordsetClass)?.Table
          ?? throw new InvalidOperationException("Not a recordset of this server.")).ToList();
        try
        {
          foreach (DataTable t in tables) SaveTable(t);
          Db.AcceptChanges();
        }
        catch
        {
          Db.RejectChanges();
          throw;
        }
        foreach (DataTable t in tables) t.AcceptChanges();
        return true;
      }
    }

    private static void SaveTable(DataTable t)
    {
      DataTable store = T(t.TableName);
      bool log = store.TableName.Equals("tblSYRADEXErrorLog", StringComparison.OrdinalIgnoreCase);
      foreach (DataRow r in t.Rows.Cast<DataRow>().ToList())
      {
        if (r.RowState == DataRowState.Added)
        {
          DataRow n = store.NewRow();
          Copy(r, n, log);
          AutoKey(n);
          store.Rows.Add(n);
        }
        else if (r.RowState == DataRowState.Modified)
        {
          DataRow s = Find(store, r) ?? throw new InvalidOperationException("Row cannot be located for updating in " + store.TableName + ".");
          Copy(r, s, log);
        }
        else if (r.RowState == DataRowState.Deleted)
        {
          Find(store, r)?.Delete();
        }
      }
    }

    private static void Copy(DataRow from, DataRow to, bool truncate)
    {
      foreach (DataColumn c in from.Table.Columns)
      {
        if (!to.Table.Columns.Contains(c.ColumnName)) continue;
        DataColumn sc = to.Table.Columns[c.ColumnName];
        object v = ToType(from[c], sc.DataType);
        if (truncate && v is string s && sc.MaxLength > 0 && s.Length > sc.MaxLength) v = s.Substring(0, sc.MaxLength);
        if (!Equals(to[sc], v)) to[sc] = v;
      }
    }

    private static DataRow Find(DataTable store, DataRow r)
    {
      if (store.PrimaryKey.Length == 0) throw new InvalidOperationException(store.TableName + " has no primary key.");
      var key = store.PrimaryKey.Select(k =>
      {
        if (!r.Table.Columns.Contains(k.ColumnName)) throw new InvalidOperationException("The key column " + k.ColumnName + " is missing from the recordset.");
        return ToType(r[k.ColumnName, DataRowVersion.Original], k.DataType);
      }).ToArray();
      return store.Rows.Find(key);
    }
  }
}
