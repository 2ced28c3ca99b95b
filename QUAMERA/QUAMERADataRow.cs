using System;
using System.Data;

namespace QUAMERA
{
    /// <summary>Lecture des colonnes d'un DataRow ; DBNull donne la valeur par défaut du type.</summary>
    public static class QUAMERADataRow
    {
        public static int getInt(DataRow row, string col)
        {
            object o = row[col];
            if (o == DBNull.Value) return 0;
            return Convert.ToInt32(o);
        }

        public static string getString(DataRow row, string col)
        {
            object o = row[col];
            if (o == DBNull.Value) return "";
            return o.ToString();
        }

        public static decimal getDecimal(DataRow row, string col)
        {
            object o = row[col];
            if (o == DBNull.Value) return 0;
            return Convert.ToDecimal(o);
        }

        public static DateTime getDateTime(DataRow row, string col)
        {
            object o = row[col];
            if (o == DBNull.Value) return DateTime.MinValue;
            return Convert.ToDateTime(o);
        }

        /// <summary>0 si la colonne n'existe pas.</summary>
        public static int getInt_CheckExists(DataRow row, string col)
        {
            if (!row.Table.Columns.Contains(col)) return 0;
            return getInt(row, col);
        }

        /// <summary>"" si la colonne n'existe pas.</summary>
        public static string getString_CheckExists(DataRow row, string col)
        {
            if (!row.Table.Columns.Contains(col)) return "";
            return getString(row, col);
        }

        public static decimal getDecimal_ifNotNull(DataRow row, string col, decimal defaut)
        {
            object o = row[col];
            if (o == DBNull.Value) return defaut;
            return Convert.ToDecimal(o);
        }

        /// <summary>Vrai si la valeur est non nulle ; defaut si la colonne n'existe pas ou est null.</summary>
        public static bool getbool_ifNotNullAndExists(DataRow row, string col, bool defaut)
        {
            if (!row.Table.Columns.Contains(col)) return defaut;
            object o = row[col];
            if (o == DBNull.Value) return defaut;
            return Convert.ToInt32(o) != 0;
        }
    }
}
