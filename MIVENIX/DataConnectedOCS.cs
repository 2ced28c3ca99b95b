using System.Data;

namespace MIVENIX
{
    /// <summary>
    /// Base des classes qui travaillent sur une connexion : requêtes passées à la connexion
    /// (dans sa transaction quand une est ouverte). DataConnectedMIVENIX est le même type (GlobalUsings.cs).
    /// </summary>
    public class DataConnectedOCS : DataConnectedOCSInterface
    {
        protected DataConnectionOCS _dataConnection;

        public DataConnectedOCS(DataConnectionOCS v_dataConnection)
        {
            _dataConnection = v_dataConnection;
        }

        public DataConnectionOCS getDataConnection()
        {
            return _dataConnection;
        }

        public DataTable Select(string sql)
        {
            return _dataConnection.Select(sql);
        }

        public void Exec(string sql)
        {
            _dataConnection.Exec(sql);
        }

        public int SelectInt(string sql)
        {
            return _dataConnection.SelectInt(sql);
        }

        public long SelectInt64(string sql)
        {
            return _dataConnection.SelectInt64(sql);
        }

        public string SelectString(string sql)
        {
            return _dataConnection.SelectString(sql);
        }

        public long getID(string generateur)
        {
            return _dataConnection.getID(generateur);
        }
    }

    /// <summary>DataConnectedOCS qui garde aussi la connexion aux photos (null sans elle).</summary>
    public class DataConnectedOCSAndPhoto : DataConnectedOCS
    {
        private readonly DataConnectionOCS _dataConnectionPhoto;

        public DataConnectedOCSAndPhoto(DataConnectionOCS v_dataConnection)
            : base(v_dataConnection)
        {
        }

        public DataConnectedOCSAndPhoto(DataConnectionOCSAndPhoto v_dataConnection)
            : base(v_dataConnection)
        {
            _dataConnectionPhoto = v_dataConnection.getDataConnectionPhoto();
        }

        public DataConnectionOCS getDataConnectionPhoto()
        {
            return _dataConnectionPhoto;
        }
    }
}
