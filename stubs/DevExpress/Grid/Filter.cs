// Stand-in for the DevExpress filter criteria (CriteriaOperator, CriteriaToWhereClauseHelper), written from what
// src/ uses: the grid's auto-filter row builds the criteria, and GetDataSetWhere prints them DataSet-style.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    /// <summary>A filter condition over the grid's fields.</summary>
    public abstract class CriteriaOperator
    {
        internal abstract string ToDataSetWhere();

        public override string ToString() => ToDataSetWhere();
    }

    public static class CriteriaToWhereClauseHelper
    {
        /// <summary>The criteria as DataSet filter text, e.g. <c>[f] LIKE '%abc%' And [g] = 5</c>; "" for null.</summary>
        public static string GetDataSetWhere(CriteriaOperator criteria) => criteria?.ToDataSetWhere() ?? "";
    }

    /// <summary>All of the conditions at once.</summary>
    internal sealed class AndCriteria : CriteriaOperator
    {
        public AndCriteria(IEnumerable<CriteriaOperator> operands) { Operands = operands.ToList(); }
        public List<CriteriaOperator> Operands { get; }
        internal override string ToDataSetWhere() => string.Join(" And ", Operands.Select(o => o.ToDataSetWhere()));
    }

    internal enum FieldCondition { Contains, Equals, SameDay }

    /// <summary>One filter-row cell: text contains, value equals, or date falls on the day.</summary>
    internal sealed class FieldCriteria : CriteriaOperator
    {
        public FieldCriteria(string field, FieldCondition condition, object value)
        {
            Field = field;
            Condition = condition;
            Value = value;
        }

        public string Field { get; }
        public FieldCondition Condition { get; }
        public object Value { get; }

        internal override string ToDataSetWhere()
        {
            string field = "[" + Field + "]";
            switch (Condition)
            {
                case FieldCondition.Contains:
                    string text = Value.ToString().Replace("[", "[[]").Replace("%", "[%]").Replace("*", "[*]").Replace("'", "''");
                    return $"{field} LIKE '%{text}%'";
                case FieldCondition.SameDay:
                    DateTime day = ((DateTime)Value).Date;
                    return $"({field} >= {Literal(day)} And {field} < {Literal(day.AddDays(1))})";
                default:
                    return $"{field} = {Literal(Value)}";
            }
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case bool b: return b ? "True" : "False";
                case DateTime d: return "#" + d.ToString("M/d/yyyy", CultureInfo.InvariantCulture) + "#";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case IConvertible c when IsNumber(value): return c.ToString(CultureInfo.InvariantCulture);
                default: return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        internal static bool IsNumber(object value) => value is int || value is long || value is short || value is byte
            || value is decimal || value is double || value is float || value is uint || value is ulong || value is ushort || value is sbyte;

        /// <summary>Whether a cell value meets the condition (used when the view filters by itself).</summary>
        public bool Match(object cell)
        {
            if (cell == null || cell == DBNull.Value) return false;
            switch (Condition)
            {
                case FieldCondition.Contains:
                    return cell.ToString().IndexOf(Value.ToString(), StringComparison.CurrentCultureIgnoreCase) >= 0;
                case FieldCondition.SameDay:
                    return cell is DateTime d && d.Date == ((DateTime)Value).Date;
                default:
                    if (IsNumber(cell) && IsNumber(Value)) return Convert.ToDecimal(cell) == Convert.ToDecimal(Value);
                    return string.Equals(cell.ToString(), Value.ToString(), StringComparison.CurrentCultureIgnoreCase);
            }
        }
    }
}
