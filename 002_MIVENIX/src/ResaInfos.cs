/*
 * Describes one meal reservation or cancellation request and its result, with text forms for
 * display and a fixed binary layout. The BinaryReader and BinaryWriter overloads let
 * IndividuResaInfos place each reservation inside its own record. The Stream overloads wrap a new
 * reader or writer for standalone use.
 */
using System;
using System.IO;
using QUAMERA;

namespace MIVENIX
{
    public class ResaInfos : SerializableQUAMERA
    {
        private static int _versionClass = 1;

        private int _versionSerialisation = _versionClass;
        public int id_web = 0;
        public Int64 id_ocs = 0;
        public int individu = 0;
        public int prestation = 0;
        public DateTime jourReserved = DateTime.MinValue;
        public DateTime jourOfResa = DateTime.MinValue;
        public int repas = 0;
        public int lecteur = 0;
        public bool enregistrer = false;
        public bool doDelete = false;
        public decimal montant = 0.0m;
        /// <summary>
        /// NotDefined has the alias enregistrer, so a new object with no result yet shows as a
        /// recorded request in ToString.
        /// </summary>
        public codeAcces codeRetour = codeAcces.NotDefined;

        public string ToStringDetail()
        {
            if (enregistrer == true)
                return "Repas réservé pour le " + jourReserved.ToString("dddd dd MMMM") +
                    " - Prestation : " + prestation.ToString() +
                    " - IndividuID : " + individu.ToString();
            else
                return "Non réservé : " + codeRetour.ToString() +
                " (" + jourReserved.ToString("dddd dd MMMM") +
                " - Prestation : " + prestation.ToString() +
                " - IndividuID : " + individu.ToString() + ")";
        }
        public override string ToString()
        {
            // The order of the checks matters: a deletion request wins over any result, and a
            // reservation counts as made only with Passage_Autorise. NotDefined means not yet
            // handled. The refusal text uses codeRetour.ToString(), which may print any alias of
            // the code. Day and month names follow the current culture.
            if (doDelete == true)
                return "Demande de suppression de la réservation : " + jourReserved.ToString("dddd dd MMMM");
            else if (enregistrer == true && codeRetour == codeAcces.Passage_Autorise)
                return "Repas réservé pour le " + jourReserved.ToString("dddd dd MMMM");
            else if (codeRetour == codeAcces.NotDefined)
                return "Demande enregistrée pour le : " + jourReserved.ToString("dddd dd MMMM");
            else
                return "Non réservé : " + codeRetour.ToString() + 
                    " (" + jourReserved.ToString("dddd dd MMMM") + ")";
        }
        /// <summary>
        /// Must read exactly what Serialize writes, in the same order and sizes: id_ocs as 8 bytes,
        /// both dates as 8-byte ticks, and the two flags as bools. individu and montant are not
        /// part of the layout, so they stay 0 after reading.
        /// </summary>
        public void Deserialize(System.IO.BinaryReader reader)
        {
            _versionSerialisation = reader.ReadInt32();
            id_ocs = reader.ReadInt64();
            id_web = reader.ReadInt32();
            codeRetour = (codeAcces)reader.ReadInt32();
            enregistrer = reader.ReadBoolean();
            doDelete = reader.ReadBoolean();
            jourOfResa = new DateTime(reader.ReadInt64());
            jourReserved = new DateTime(reader.ReadInt64());
            lecteur = reader.ReadInt32();
            prestation = reader.ReadInt32();
            repas = reader.ReadInt32();
        }

        public void Deserialize(System.IO.Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            Deserialize(reader);
        }

        /// <summary>
        /// Does not flush; the Stream overload flushes after calling this, and a caller passing its
        /// own writer must flush it.
        /// </summary>
        public void Serialize(System.IO.BinaryWriter writer)
        {
            writer.Write(getVersionSerialisation());
            writer.Write(id_ocs);
            writer.Write(id_web);
            writer.Write((int)codeRetour);
            writer.Write(enregistrer);
            writer.Write(doDelete);
            writer.Write(jourOfResa.Ticks);
            writer.Write(jourReserved.Ticks);
            writer.Write(lecteur);
            writer.Write(prestation);
            writer.Write(repas);
        }

        public void Serialize(System.IO.Stream stream)
        {
            BinaryWriter bw = new BinaryWriter(stream);
            Serialize(bw);
            bw.Flush();
        }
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
