using System;
using System.Globalization;

namespace QUAMERA
{
    /// <summary>
    /// Fragments SQL Firebird (littéraux de date, d'heure, de chaîne et de nombre).
    /// Les colonnes "heure" sont des TIMESTAMP façon Delphi : dateO (30/12/1899) + l'heure.
    /// </summary>
    public static class QUAMERAFirebird
    {
        /// <summary>Date zéro des heures seules (TDateTime Delphi = 0).</summary>
        public static DateTime dateO = new DateTime(1899, 12, 30);

        /// <summary>'aaaa-mm-jj'</summary>
        public static string ToSQLJour(DateTime d)
        {
            return "'" + d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>'aaaa-mm-jj hh:mm:ss'</summary>
        public static string ToSQLJourHeure(DateTime d)
        {
            return "'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>L'heure posée sur dateO : '1899-12-30 hh:mm:ss'</summary>
        public static string ToSQLHeure(DateTime d)
        {
            return ToSQLJourHeure(dateO.Add(d.TimeOfDay));
        }

        /// <summary>'hh:mm' (comparé à un cast(... as time))</summary>
        public static string ToSQLHeureShort(DateTime d)
        {
            return "'" + d.ToString("HH:mm", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>'hh:mm:ss' (comparé à un cast(... as time))</summary>
        public static string ToSQLHeureSeule(DateTime d)
        {
            return "'" + d.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>cast('hh:mm:ss' as time) : utilisable dans un calcul d'heures</summary>
        public static string ToSQLHeureCast(DateTime d)
        {
            return "cast(" + ToSQLHeureSeule(d) + " as time)";
        }

        /// <summary>cast(champ as date) = 'aaaa-mm-jj'</summary>
        public static string ToSQLJourCastEgal(string champ, DateTime d)
        {
            return "cast(" + champ + " as date) = " + ToSQLJour(d);
        }

        /// <summary>Chaîne entre quotes (quotes doublées) ; null donne null.</summary>
        public static string ToSQLString(string s)
        {
            if (s == null) return "null";
            return quotedStr(s);
        }

        /// <summary>Chaîne entre quotes, les quotes intérieures doublées.</summary>
        public static string quotedStr(string s)
        {
            return "'" + (s ?? "").Replace("'", "''") + "'";
        }

        /// <summary>Nombre avec un point décimal.</summary>
        public static string ToSqlDecimal(decimal d)
        {
            return d.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Nombre avec un point décimal.</summary>
        public static string ToSqlFloat(double d)
        {
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>null pour 0, sinon le nombre.</summary>
        public static string NullIfZero(int i)
        {
            return NullIfZero((long)i);
        }

        public static string NullIfZero(long i)
        {
            if (i == 0) return "null";
            return i.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Requête qui compte les colonnes 'champ' de la table 'table' (> 0 si elle existe).</summary>
        public static string fieldExistsInTable_sql(string table, string champ)
        {
            return "select count(*) from rdb$relation_fields where rdb$relation_name = upper(" + quotedStr(table) +
                   ") and trim(rdb$field_name) = upper(" + quotedStr(champ) + ")";
        }
    }

    /// <summary>Littéraux SQL.</summary>
    public static class DMISQLFormat
    {
        public static string toSQL(string s)
        {
            return QUAMERAFirebird.ToSQLString(s);
        }

        public static string toSQL(int i)
        {
            return i.ToString(CultureInfo.InvariantCulture);
        }
    }
}
