/*
 * Carries one individual's reservation answer: a result code, a list of ResaInfos, an optional
 * individual record and the server's date and time, read and written as one binary record.
 * Serialize and Deserialize must keep the same order. That order is version, code, reservation
 * count, each reservation, a presence flag, the individual, and then the date ticks only when the
 * version is above 1.
 */
using System;
using System.Collections;
using System.IO;
using QUAMERA;

namespace MIVENIX
{
    public class IndividuResaInfos:SerializableQUAMERA
    {
        private static int _versionClass = 2;

        /// <summary>
        /// Starts at class version 2. Deserialize overwrites it with the version it reads, so a
        /// version 1 record is written back without the date.
        /// </summary>
        private int _versionSerialisation = _versionClass;
        public ArrayList resas = new ArrayList();
        public IndivInfoBase individuInfos = null;
        public codeAcces codeRetour;
        DateTime _dateheureServeur;
        public DateTime dateheureServeur 
        {
            get { return _dateheureServeur; }
            set { _dateheureServeur = value; }
        }


        public void setLecteurIfNotSetted(int lecteurID)
        {
            foreach (ResaInfos item in resas)
            {
                // Only reservations with lecteur 0 receive the given reader; any that already name
                // a reader keep it.
                if (item.lecteur == 0)
                    item.lecteur = lecteurID;
            }
        }
#region Serialisation
        public void Deserialize(System.IO.Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            _versionSerialisation = reader.ReadInt32();
            codeRetour = (codeAcces)reader.ReadInt32();
            int nbresas = reader.ReadInt32();
            for (int i=0; i< nbresas; i++) 
            {
                ResaInfos ri = new ResaInfos();
                ri.Deserialize(reader);
                resas.Add(ri);
            }
            // A value of 1 means an IndivInfoBase follows; any other value leaves individuInfos
            // null.
            int individuPresent = reader.ReadInt32();
            if (individuPresent == 1)
            {
                individuInfos = new IndivInfoBase();
                individuInfos.Deserialize(reader);
            }
            if (_versionSerialisation > 1)
                _dateheureServeur = new DateTime(reader.ReadInt64());
        }
        public void Serialize(System.IO.Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(getVersionSerialisation());
            writer.Write((int)codeRetour);
            writer.Write(resas.Count);
            foreach (ResaInfos ri in resas)
            {
                ri.Serialize(writer);
            }
            if (individuInfos == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(1);
                individuInfos.Serialize(writer);
            }
            if (_versionSerialisation > 1)
            {
                // An unset server date is replaced by the current local time before writing, so
                // serializing changes the object itself.
                if (QUAMERADateTime.isNull(_dateheureServeur))
                    _dateheureServeur = DateTime.Now;
                writer.Write(_dateheureServeur.Ticks);
            }
            writer.Flush();
        }
        #endregion
        #region SerializableQUAMERA Membres

        public int getVersionSerialisation()
        {
            return _versionSerialisation;
        }
        public void setVersionSerialisation(int value)
        {
            _versionSerialisation = value;
        }

        #endregion
    }
}
