/*
 * Wraps one Firebird connection and exposes typed single-value queries built on SelectValue. Every
 * query path takes _lock, and command() then opens the connection if needed and attaches any
 * pending transaction, so calls from several threads run one at a time on the same connection. A
 * NULL value or a missing row becomes null in SelectValue, then 0, "" or DateTime.MinValue in the
 * typed helpers.
 */
using System;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Connexion à la base OCS (Firebird), paramètres lus dans PelmenoCSv2.ini (section [DATABASE]).
    /// La connexion s'ouvre à la première requête ; entre StartTransaction et Commit/Rollback
    /// les requêtes passent dans la transaction ouverte, sinon chacune est validée seule.
    /// DataConnectionMIVENIX est le même type (GlobalUsings.cs).
    /// </summary>
    public class DataConnectionOCS : DMISQLInterface
    {
        private const string SECTION = "DATABASE";

        /// <summary>
        /// Set at construction; Connect reads host, port, database, user and password from it each
        /// time it opens a new connection.
        /// </summary>
        private readonly DatabaseConnectionParams _params;
        private FbConnection _connection;
        /// <summary>
        /// Non-null only between StartTransaction and Commit, Rollback or Disconnect; command()
        /// attaches it to every query in that span.
        /// </summary>
        private FbTransaction _transaction;
        /// <summary>
        /// Guards both fields and each query. Monitor locks are reentrant, so StartTransaction and
        /// command can call Connect while already holding the lock.
        /// </summary>
        private readonly object _lock = new object();

        public DataConnectionOCS()
            : this(getBaseParams())
        {
        }

        /// <summary>Connexion à une autre base que celle du fichier ini.</summary>
        public DataConnectionOCS(DatabaseConnectionParams connectionParams)
        {
            _params = connectionParams;
        }

        /// <summary>Paramètres de la base lus dans PelmenoCSv2.ini.</summary>
        public static DatabaseConnectionParams getBaseParams()
        {
            // Each key falls back to the value that a new DatabaseConnectionParams already holds,
            // so a missing key keeps that default.
            IniFile ini = new IniFile(PelmenoIniFile.getFileName());
            DatabaseConnectionParams p = new DatabaseConnectionParams();
            p.host = ini.GetValue(SECTION, "host", p.host);
            p.portNumber = int.Parse(ini.GetValue(SECTION, "port", p.portNumber.ToString()));
            p.database = ini.GetValue(SECTION, "database", p.database);
            p.user = ini.GetValue(SECTION, "user", p.user);
            p.password = ini.GetValue(SECTION, "password", p.password);
            return p;
        }

        #region connexion

        public void Connect()
        {
            lock (_lock)
            {
                // An existing connection that is closed or broken is not reused; a new one is
                // opened in its place.
                if (_connection != null && _connection.State == ConnectionState.Open) return;
                FbConnectionStringBuilder cs = new FbConnectionStringBuilder();
                cs.DataSource = _params.host;
                cs.Port = _params.portNumber;
                cs.Database = _params.database;
                cs.UserID = _params.user;
                cs.Password = _params.password;
                cs.Charset = "UTF8";
                FbConnection c = new FbConnection(cs.ToString());
                c.Open();
                // The field is assigned only after Open succeeds, so a failed Open throws and
                // leaves the field as it was.
                _connection = c;
            }
        }

        public void Disconnect()
        {
            lock (_lock)
            {
                // The transaction reference is dropped without Commit or Rollback, so a later
                // StartTransaction begins a new one.
                _transaction = null;
                if (_connection == null) return;
                FbConnection c = _connection;
                // The field is cleared before Close, so even if Close or Dispose throws, the next
                // query reconnects.
                _connection = null;
                c.Close();
                c.Dispose();
            }
        }

        /// <summary>Vrai si la base répond.</summary>
        public bool isConnectionOK()
        {
            try
            {
                // rdb$database has a single row. Any exception, including a failed open, gives
                // false.
                SelectValue("select 1 from rdb$database");
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region transactions

        /// <summary>
        /// Une transaction déjà ouverte est gardée (Firebird n'en permet qu'une par connexion ;
        /// CheckBadgeForcerRefus rappelle CheckBadge dans la sienne) : le premier Commit/Rollback la termine.
        /// </summary>
        public void StartTransaction()
        {
            lock (_lock)
            {
                Connect();
                if (_transaction != null) return;
                _transaction = _connection.BeginTransaction();
            }
        }

        public void Commit()
        {
            lock (_lock)
            {
                if (_transaction == null) return;
                FbTransaction t = _transaction;
                // The field is cleared before Commit: if Commit throws, no transaction is pending
                // and the next StartTransaction starts a new one.
                _transaction = null;
                t.Commit();
            }
        }

        public void Rollback()
        {
            lock (_lock)
            {
                if (_transaction == null) return;
                FbTransaction t = _transaction;
                _transaction = null;
                t.Rollback();
            }
        }

        public void Commit_NoException()
        {
            // Errors are only logged, so the caller cannot tell whether the commit reached the
            // base.
            try { Commit(); }
            catch (Exception e) { QUAMERAConsole.WriteLine("Erreur Commit : " + e.Message); }
        }

        public void Rollback_NoException()
        {
            try { Rollback(); }
            catch (Exception e) { QUAMERAConsole.WriteLine("Erreur Rollback : " + e.Message); }
        }

        #endregion

        #region requêtes

        private FbCommand command(string sql, FbParameter[] parametres)
        {
            // Opens the connection lazily. Callers already hold _lock, which keeps _transaction
            // stable until the command runs.
            Connect();
            FbCommand cmd = new FbCommand(sql, _connection);
            if (_transaction != null) cmd.Transaction = _transaction;
            cmd.Parameters.AddRange(parametres);
            return cmd;
        }

        public DataTable Select(string sql)
        {
            return Select(sql, new FbParameter[0]);
        }

        /// <summary>Les valeurs de la requête sont des paramètres (@nom).</summary>
        public DataTable Select(string sql, params FbParameter[] parametres)
        {
            lock (_lock)
            {
                using (FbCommand cmd = command(sql, parametres))
                using (FbDataAdapter da = new FbDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    // Fill loads every row into memory; the command and the adapter are disposed
                    // when the table is returned.
                    da.Fill(dt);
                    return dt;
                }
            }
        }

        public void Exec(string sql)
        {
            lock (_lock)
            {
                using (FbCommand cmd = command(sql, new FbParameter[0]))
                    cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Première colonne de la première ligne ; null si aucune ligne ou NULL.</summary>
        public object SelectValue(string sql)
        {
            return SelectValue(sql, new FbParameter[0]);
        }

        public object SelectValue(string sql, params FbParameter[] parametres)
        {
            lock (_lock)
            {
                using (FbCommand cmd = command(sql, parametres))
                {
                    // ExecuteScalar gives null when no row comes back and DBNull.Value for a NULL
                    // column; both become null here. Example: max(ID) on an empty PASSAGE gives
                    // DBNull, then null, then 0 in SelectInt64.
                    object o = cmd.ExecuteScalar();
                    return o == DBNull.Value ? null : o;
                }
            }
        }

        /// <summary>0 si aucune valeur (les COUNT de Firebird 3 sont des BIGINT : convertis).</summary>
        public int SelectInt(string sql)
        {
            return SelectInt(sql, new FbParameter[0]);
        }

        public int SelectInt(string sql, params FbParameter[] parametres)
        {
            object o = SelectValue(sql, parametres);
            // Convert.ToInt32 accepts the Int64 of a count (long 42 gives int 42); a value outside
            // the int range throws OverflowException.
            return o == null ? 0 : Convert.ToInt32(o);
        }

        public long SelectInt64(string sql)
        {
            object o = SelectValue(sql);
            return o == null ? 0 : Convert.ToInt64(o);
        }

        /// <summary>"" si aucune valeur.</summary>
        public string SelectString(string sql)
        {
            object o = SelectValue(sql);
            return o == null ? "" : o.ToString();
        }

        public decimal SelectDecimal(string sql)
        {
            object o = SelectValue(sql);
            return o == null ? 0 : Convert.ToDecimal(o);
        }

        public double SelectFloat(string sql)
        {
            object o = SelectValue(sql);
            return o == null ? 0 : Convert.ToDouble(o);
        }

        /// <summary>Comme SelectFloat ; une erreur de conversion est écrite dans le log avec le type lu, puis relancée.</summary>
        public double SelectFloat_TestErrorConvert(string sql)
        {
            object o = SelectValue(sql);
            try
            {
                return o == null ? 0 : Convert.ToDouble(o);
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("SelectFloat : conversion impossible de " + o.GetType().FullName + " (" + o + ") : " + e.Message);
                throw;
            }
        }

        /// <summary>DateTime.MinValue si aucune valeur.</summary>
        public DateTime SelectDateTime(string sql)
        {
            object o = SelectValue(sql);
            return o == null ? DateTime.MinValue : Convert.ToDateTime(o);
        }

        /// <summary>Valeur suivante du générateur.</summary>
        public long getID(string generateur)
        {
            // gen_id(…,1) advances the generator and returns the new value; Firebird does not undo
            // this on Rollback.
            return SelectInt64("select gen_id(" + generateur + ",1) from rdb$database");
        }

        public bool tableExists(string table)
        {
            // upper() lets a lowercase name such as "passage" match "PASSAGE", because unquoted
            // identifiers are stored in upper case.
            return Convert.ToInt32(SelectValue("select count(*) from rdb$relations where rdb$relation_name = upper(@t)",
                new[] { new FbParameter("@t", table) })) > 0;
        }

        public bool fieldExistsInTable(string table, string champ)
        {
            // trim drops the blank padding of the fixed-width rdb$field_name before comparing it
            // with the upper-cased column name.
            return Convert.ToInt32(SelectValue("select count(*) from rdb$relation_fields where rdb$relation_name = upper(@t) and trim(rdb$field_name) = upper(@c)",
                new[] { new FbParameter("@t", table), new FbParameter("@c", champ) })) > 0;
        }

        #endregion
    }

    /// <summary>Connexion à la base OCS, avec une seconde connexion pour les photos.</summary>
    public class DataConnectionOCSAndPhoto : DataConnectionOCS
    {
        private readonly DataConnectionOCS _dataConnectionPhoto;

        /// <summary>
        /// Chains to the base parameterless constructor, so the main connection comes from the ini
        /// file; the photo connection is only stored and returned.
        /// </summary>
        public DataConnectionOCSAndPhoto(DataConnectionOCS dataConnectionPhoto)
        {
            _dataConnectionPhoto = dataConnectionPhoto;
        }

        public DataConnectionOCS getDataConnectionPhoto()
        {
            return _dataConnectionPhoto;
        }
    }
}
