/*
 * Holds id and designation pairs loaded from a DataTable with id, designation and complement
 * columns, and looks them up in either direction by a linear scan.
 */
using System;
using System.Collections.Generic;
using QUAMERA;

namespace MIVENIX
{
    public class OCSDataObject
    {
        public int id;
        public string designation;
        public string complement;
        public OCSDataObject(int v_id, string v_des)
        {
            id = v_id;
            designation = v_des;
        }
        public OCSDataObject()
        {
        }
        /// <summary>
        /// The complement is appended only when it is neither null nor empty: id 3, designation
        /// "Midi" and an empty complement give "3 - Midi".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(complement))
                return id.ToString() + " - " + designation + " - " + complement;
            else
                return id.ToString() + " - " + designation;
        }

        public string ToStringNoID()
        {
            if (!string.IsNullOrEmpty(complement))
                return designation + " - " + complement;
            else
                return designation;
        }
    }

    public class OCSDataObjectList
    {
        System.Collections.Generic.List<OCSDataObject> _list = new System.Collections.Generic.List<OCSDataObject>();
        public System.Collections.Generic.List<OCSDataObject> items { get { return _list; } }
        public OCSDataObjectList(System.Data.DataTable dt)
        {
            this.loadFromtable(dt);
        }
        /// <summary>
        /// Rows are appended to what the list already holds, so a second call adds them again. A
        /// row that throws while being read is skipped silently.
        /// </summary>
        public void loadFromtable(System.Data.DataTable dt)
        {
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                try
                {
                    OCSDataObject item = new OCSDataObject();
                    item.id = QUAMERADataRow.getInt_CheckExists(dr, "id");
                    item.designation = QUAMERADataRow.getString_CheckExists(dr, "designation");
                    item.complement = QUAMERADataRow.getString_CheckExists(dr, "complement");
                    _list.Add(item);
                }
                catch { }
            }
        }

        public int getID(string designation)
        {
            // Compares in lower case, so "MIDI" finds "Midi". The first match wins, and 0 means no
            // match.
            foreach (OCSDataObject od in _list)
            {
                if (od.designation.ToLower() == designation.ToLower())
                    return od.id;
            }
            return 0;
        }

        public string getDesignation(int id)
        {
            // The first item with this id gives the designation; an empty string means none was
            // found.
            foreach (OCSDataObject od in _list)
            {
                if (od.id == id)
                    return od.designation;
            }
            return string.Empty;
        }
    }

}
