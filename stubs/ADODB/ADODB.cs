// Stand-in for the ADO recordset library (ADODB interop), written from its callers in this project.
// It offers only the members the project calls. A recordset keeps its rows in a System.Data.DataTable;
// every change (AddNew, Value set, Delete) is made on that table's rows, so DataRow.RowState tells
// what was added, modified or deleted since the table's last AcceptChanges().
// Filter and Find expressions are translated into System.Data expression syntax and evaluated by
// DataTable.Select; #date# literals are read in the current culture, as DateTime.ToString() wrote them.

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace ADODB
{
    public enum LockTypeEnum { adLockUnspecified = -1, adLockReadOnly = 1, adLockPessimistic = 2, adLockOptimistic = 3, adLockBatchOptimistic = 4 }
    public enum ObjectStateEnum { adStateClosed = 0, adStateOpen = 1 }
    public enum SearchDirectionEnum { adSearchBackward = -1, adSearchForward = 1 }
    public enum BookmarkEnum { adBookmarkCurrent = 0, adBookmarkFirst = 1, adBookmarkLast = 2 }
    public enum AffectEnum { adAffectCurrent = 1, adAffectGroup = 2, adAffectAll = 3 }
    public enum DataTypeEnum { adEmpty = 0, adSmallInt = 2, adInteger = 3, adDouble = 5, adDate = 7, adBoolean = 11, adVariant = 12, adDecimal = 14, adTinyInt = 16, adBigInt = 20, adVarChar = 200 }

    public interface _Recordset
    {
        bool BOF { get; }
        bool EOF { get; }
        Fields Fields { get; }
        int RecordCount { get; }
        int State { get; }
        object Filter { get; set; }
        void MoveFirst();
        void MoveNext();
        void Close();
        void AddNew(object FieldList, object Values);
        void Delete(AffectEnum AffectRecords = AffectEnum.adAffectCurrent);
        void Find(string Criteria, int SkipRecords, SearchDirectionEnum SearchDirection, object Start = null);
    }

    [ComImport, Guid("4265046e-d142-4c67-aa4a-523ae20e9007"), CoClass(typeof(RecordsetClass))]
    public interface Recordset : _Recordset { }

    public class RecordsetClass : Recordset
    {
        private readonly DataTable table;
        private readonly Fields fields;
        private List<DataRow> rows = new List<DataRow>();   // rows in navigation order: table order, filtered
        private int pos;                                    // -1 = BOF, rows.Count = EOF
        private bool open;
        private string filter = "";

        /// <summary>A closed recordset with no rows.</summary>
        public RecordsetClass()
        {
            table = new DataTable();
            fields = new Fields(this);
            pos = 0;
        }

        /// <summary>An open recordset over this table's rows (the table is kept, not copied), on its first row.</summary>
        public RecordsetClass(DataTable table)
        {
            if (table == null) throw new ArgumentNullException(nameof(table));
            this.table = table;
            fields = new Fields(this);
            open = true;
            Refresh(null);
        }

        public DataTable Table => table;

        internal DataRow CurrentRow
        {
            get
            {
                if (pos < 0 || pos >= rows.Count)
                    throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
                return rows[pos];
            }
        }

        private static bool IsGone(DataRow r) => r.RowState == DataRowState.Deleted || r.RowState == DataRowState.Detached;

        // Rebuilds the navigation list from the table for the given (ADO) filter and moves to the first row.
        private void Refresh(string adoFilter)
        {
            HashSet<DataRow> pass = null;
            if (!string.IsNullOrEmpty(adoFilter))
                pass = new HashSet<DataRow>(table.Select(Translate(adoFilter)));
            rows = new List<DataRow>();
            foreach (DataRow r in table.Rows)
                if (!IsGone(r) && (pass == null || pass.Contains(r)))
                    rows.Add(r);
            pos = 0;
        }

        private int NextLive(int from)
        {
            int i = from;
            while (i < rows.Count && IsGone(rows[i])) i++;
            return i;
        }

        private int PrevLive(int from)
        {
            int i = from;
            while (i >= 0 && IsGone(rows[i])) i--;
            return i;
        }

        private int LiveCount
        {
            get
            {
                int n = 0;
                foreach (DataRow r in rows) if (!IsGone(r)) n++;
                return n;
            }
        }

        public bool BOF => LiveCount == 0 || pos < 0;
        public bool EOF => LiveCount == 0 || pos >= rows.Count;
        public Fields Fields => fields;
        public int RecordCount => LiveCount;
        public int State => open ? (int)ObjectStateEnum.adStateOpen : (int)ObjectStateEnum.adStateClosed;

        /// <summary>An ADO filter expression; "", null or 0 (adFilterNone) clears it. Setting it moves to the first matching row.</summary>
        public object Filter
        {
            get => filter;
            set
            {
                string f = value as string;
                if (f == null && value != null && !(value is DBNull))
                {
                    if (Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0)
                        throw new ArgumentException("Only string filters and adFilterNone are supported.");
                }
                f = f == null ? "" : f.Trim();
                Refresh(f);
                filter = f;
            }
        }

        public void MoveFirst()
        {
            if (LiveCount == 0)
                throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
            pos = NextLive(0);
        }

        public void MoveNext()
        {
            if (pos >= rows.Count || LiveCount == 0)
                throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
            pos = NextLive(pos + 1);
        }

        public void Close()
        {
            open = false;
        }

        /// <summary>Adds a new row (RowState Added) to the table and makes it current.</summary>
        public void AddNew(object FieldList, object Values)
        {
            DataRow r = table.NewRow();
            table.Rows.Add(r);
            rows.Add(r);
            pos = rows.Count - 1;
        }

        /// <summary>Deletes the current row (DataRow.Delete). It stays current until the next move; MoveNext goes to the row that followed.</summary>
        public void Delete(AffectEnum AffectRecords = AffectEnum.adAffectCurrent)
        {
            if (AffectRecords != AffectEnum.adAffectCurrent)
                throw new NotSupportedException("Only adAffectCurrent is supported.");
            DataRow r = CurrentRow;
            if (IsGone(r))
                throw new InvalidOperationException("The current record has been deleted.");
            r.Delete();
        }

        /// <summary>Moves forward (from the first row for adBookmarkFirst, else from the current row) to the next row matching the criterion; EOF when none matches.</summary>
        public void Find(string Criteria, int SkipRecords, SearchDirectionEnum SearchDirection, object Start = null)
        {
            var match = new HashSet<DataRow>(table.Select(Translate(Criteria)));
            int from = (Start is BookmarkEnum && (BookmarkEnum)Start == BookmarkEnum.adBookmarkFirst) ? 0 : pos;
            for (int i = Math.Max(from + SkipRecords, 0); i < rows.Count; i++)
                if (!IsGone(rows[i]) && match.Contains(rows[i])) { pos = i; return; }
            pos = rows.Count;
        }

        // ---- ADO expression -> System.Data expression ----

        private static readonly Regex NullCompare = new Regex(@"(\[[^\]]+\]|\w+)\s*(=|<>)\s*NULL\b", RegexOptions.IgnoreCase);
        private static readonly Regex DateLiteral = new Regex(@"#([^#]*)#");

        // Rewrites the parts outside '...' string literals: "X=NULL" -> "X IS NULL", "X<>NULL" -> "X IS NOT NULL",
        // #date# (current culture) -> #MM/dd/yyyy HH:mm:ss# (the invariant form System.Data reads).
        internal static string Translate(string expr)
        {
            var sb = new StringBuilder();
            int i = 0;
            while (i < expr.Length)
            {
                int q = expr.IndexOf('\'', i);
                string outside = q < 0 ? expr.Substring(i) : expr.Substring(i, q - i);
                sb.Append(TranslateOutside(outside));
                if (q < 0) break;
                // copy the quoted literal unchanged, including doubled '' escapes
                int j = q + 1;
                while (j < expr.Length)
                {
                    if (expr[j] == '\'')
                    {
                        if (j + 1 < expr.Length && expr[j + 1] == '\'') { j += 2; continue; }
                        break;
                    }
                    j++;
                }
                int end = Math.Min(j + 1, expr.Length);
                sb.Append(expr, q, end - q);
                i = end;
            }
            return sb.ToString();
        }

        private static string TranslateOutside(string s)
        {
            s = NullCompare.Replace(s, m => m.Groups[1].Value + (m.Groups[2].Value == "=" ? " IS NULL" : " IS NOT NULL"));
            s = DateLiteral.Replace(s, m => "#" + ParseDate(m.Groups[1].Value.Trim()).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "#");
            return s;
        }

        internal static DateTime ParseDate(string text)
        {
            DateTime d;
            if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            throw new FormatException("Not a date: " + text);
        }
    }

    public class Fields
    {
        private readonly RecordsetClass rs;

        internal Fields(RecordsetClass rs) { this.rs = rs; }

        public int Count => rs.Table.Columns.Count;

        /// <summary>A field by column name (case-insensitive) or by zero-based index.</summary>
        public Field this[object Index]
        {
            get
            {
                DataColumnCollection cols = rs.Table.Columns;
                DataColumn c;
                if (Index is string name)
                {
                    c = cols[name];   // DataColumnCollection falls back to a case-insensitive match
                    if (c == null)
                        throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal: " + name);
                }
                else
                {
                    int i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
                    if (i < 0 || i >= cols.Count)
                        throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal: " + i);
                    c = cols[i];
                }
                return new Field(rs, c);
            }
        }
    }

    public class Field
    {
        private readonly RecordsetClass rs;
        private readonly DataColumn column;

        internal Field(RecordsetClass rs, DataColumn column)
        {
            this.rs = rs;
            this.column = column;
        }

        public string Name => column.ColumnName;

        /// <summary>get: the current row's stored value (DBNull.Value for null). set: converted to the column's type.</summary>
        public object Value
        {
            get => rs.CurrentRow[column];
            set => rs.CurrentRow[column] = Coerce(value, column.DataType);
        }

        /// <summary>Text columns: the character length (int.MaxValue when unlimited). Others: the byte size.</summary>
        public int DefinedSize
        {
            get
            {
                Type t = column.DataType;
                if (t == typeof(string)) return column.MaxLength < 0 ? int.MaxValue : column.MaxLength;
                if (t == typeof(byte) || t == typeof(sbyte)) return 1;
                if (t == typeof(short) || t == typeof(bool)) return 2;
                if (t == typeof(int) || t == typeof(float)) return 4;
                if (t == typeof(long) || t == typeof(double) || t == typeof(DateTime)) return 8;
                if (t == typeof(decimal)) return 19;
                return 16;
            }
        }

        public DataTypeEnum Type
        {
            get
            {
                Type t = column.DataType;
                if (t == typeof(string)) return DataTypeEnum.adVarChar;
                if (t == typeof(int)) return DataTypeEnum.adInteger;
                if (t == typeof(short)) return DataTypeEnum.adSmallInt;
                if (t == typeof(byte)) return DataTypeEnum.adTinyInt;
                if (t == typeof(long)) return DataTypeEnum.adBigInt;
                if (t == typeof(double) || t == typeof(float)) return DataTypeEnum.adDouble;
                if (t == typeof(decimal)) return DataTypeEnum.adDecimal;
                if (t == typeof(DateTime)) return DataTypeEnum.adDate;
                if (t == typeof(bool)) return DataTypeEnum.adBoolean;
                return DataTypeEnum.adVariant;
            }
        }

        // Converts a value to the column type the way the code expects the provider to: null, DBNull and the
        // text "NULL" become DBNull; "" becomes DBNull except in text columns; text is parsed in the current
        // culture first, then the invariant culture.
        internal static object Coerce(object value, Type t)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (t == typeof(object) || t.IsInstanceOfType(value)) return value is string s0 && s0 == "NULL" ? (object)DBNull.Value : value;

            if (value is string s)
            {
                if (s == "NULL") return DBNull.Value;
                if (t == typeof(string)) return s;
                string v = s.Trim();
                if (v.Length == 0) return DBNull.Value;
                if (t == typeof(bool))
                {
                    bool b;
                    if (bool.TryParse(v, out b)) return b;
                    return ParseNumber(v) != 0m;
                }
                if (t == typeof(DateTime)) return RecordsetClass.ParseDate(v);
                if (t == typeof(double)) return double.Parse(v, NumberStyles.Float, NumberCulture(v));
                if (t == typeof(float)) return float.Parse(v, NumberStyles.Float, NumberCulture(v));
                if (t == typeof(Guid)) return new Guid(v);
                if (IsNumeric(t)) return Convert.ChangeType(ParseNumber(v), t, CultureInfo.InvariantCulture);
                return Convert.ChangeType(v, t, CultureInfo.CurrentCulture);
            }

            if (t == typeof(string)) return Convert.ToString(value, CultureInfo.CurrentCulture);
            if (value is bool && IsNumeric(t)) return Convert.ChangeType((bool)value ? -1 : 0, t, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, t, CultureInfo.CurrentCulture);
        }

        private static bool IsNumeric(Type t) =>
            t == typeof(byte) || t == typeof(sbyte) || t == typeof(short) || t == typeof(ushort) || t == typeof(int) ||
            t == typeof(uint) || t == typeof(long) || t == typeof(ulong) || t == typeof(decimal) || t == typeof(double) || t == typeof(float);

        private static CultureInfo NumberCulture(string v)
        {
            double d;
            return double.TryParse(v, NumberStyles.Float, CultureInfo.CurrentCulture, out d) ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
        }

        private static decimal ParseNumber(string v)
        {
            decimal d;
            if (decimal.TryParse(v, NumberStyles.Float, CultureInfo.CurrentCulture, out d)) return d;
            if (decimal.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            throw new FormatException("Not a number: " + v);
        }
    }
}
