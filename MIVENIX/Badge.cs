using System;
using System.Text;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Un badge lu : code lu, numéro du badge (INDIVIDU.BADGE), fonction et type (table BADGE).
    /// Les énumérations sont dans 002_MIVENIX/src/Badge.cs.
    /// </summary>
    public class Badge
    {
        string _badgeLu;
        int _num;
        BadgeFonction _fonction;
        BadgeType _type;
        int _individuTableBadge;

        public Badge(string badgeLu, int num, BadgeFonction fonction, BadgeType type)
        {
            _badgeLu = badgeLu;
            _num = num;
            _fonction = fonction;
            _type = type;
        }

        public string badgeLu { get { return _badgeLu; } }
        public int num { get { return _num; } }
        public BadgeFonction Fonction { get { return _fonction; } }
        public BadgeType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        /// <summary>
        /// Individu lié au badge dans la table BADGE (colonne INDIVIDU), 0 sinon.
        /// </summary>
        public int individuTableBadge
        {
            get { return _individuTableBadge; }
            set { _individuTableBadge = value; }
        }

        /// <summary>
        /// Réglages des badges, chargés par GeneralParams.
        /// </summary>
        public static BadgeParams badgeParams { get; set; }

        #region Tickets de badge oublié
        // Code imprimé sur le ticket : 12 chiffres, "99", le type BadgeOubli (3), le numéro du
        // ticket sur 7 chiffres (générateur BADGE_OUBLI_PASSAGE) et les 2 derniers chiffres du
        // badge de l'individu. Ex. ticket 42, badge 12345 : "993000004245".
        const string socBadgeOubli = "99";

        public static string badgeOubliNumToBadgeLu(int num, int indivBadge)
        {
            return socBadgeOubli + ((int)BadgeType.BadgeOubli).ToString() + num.ToString("D7") + (Math.Abs(indivBadge) % 100).ToString("D2");
        }

        /// <summary>
        /// Vrai si le code lu a la forme d'un ticket de badge oublié ; donne alors la société, le
        /// type et le numéro du ticket.
        /// </summary>
        public static bool isbadgeOubli(string badgeLu, out string soc, out int type, out int n)
        {
            soc = "";
            type = 0;
            n = 0;
            if (badgeLu == null || badgeLu.Length != 12 || !badgeLu.StartsWith(socBadgeOubli)) return false;
            foreach (char c in badgeLu)
                if (c < '0' || c > '9') return false;
            if (badgeLu[2] - '0' != (int)BadgeType.BadgeOubli) return false;
            soc = badgeLu.Substring(0, 2);
            type = badgeLu[2] - '0';
            n = int.Parse(badgeLu.Substring(3, 7));
            return true;
        }

        public static Badge newBadgeOubliTicket(string badgeLu)
        {
            string soc; int type, n;
            isbadgeOubli(badgeLu, out soc, out type, out n);
            return new Badge(badgeLu, n, BadgeFonction.FB_Inconnue, BadgeType.OubliTicket);
        }
        #endregion
    }

    /// <summary>
    /// Réglages des badges (PARAMETRES_GENERAUX).
    /// </summary>
    public class BadgeParams
    {
        /// <summary>
        /// Les codes lus ont une clé de contrôle : sans elle, la recherche dans BADGE accepte
        /// aussi un dernier chiffre différent.
        /// </summary>
        public bool controler_modulo = false;

        /// <summary>
        /// Sans la colonne CONTROLER_MODULO, le réglage reste à faux.
        /// </summary>
        public void loadFromBase(DataConnectionOCS dataConnection)
        {
            try
            {
                controler_modulo = dataConnection.SelectInt("select CONTROLER_MODULO from PARAMETRES_GENERAUX") == 1;
            }
            catch
            { }
        }
    }

    public static class BadgeControl
    {
        /// <summary>
        /// Le badge désigné par ident. Un code lu en entier (isFullBadgeNum) est d'abord cherché dans
        /// la table BADGE (badges techniques, jetables, codes liés à un numéro) ; sinon ident est le
        /// numéro du badge de l'individu. Un ident qui n'est pas un nombre est un badge inconnu.
        /// </summary>
        public static Badge getBadge(string ident, bool isFullBadgeNum, DataConnectionOCS dataConnection)
        {
            if (isFullBadgeNum)
            {
                Badge badge = BadgeTable.getBadgeNumFromTableBADGE(dataConnection, ident);
                if (badge != null) return badge;
            }
            int num;
            if (ident == null || !int.TryParse(ident.Trim(), out num))
                throw new AccesException(codeAcces.BADGE_UNKNOWN);
            return new Badge(ident, num, BadgeFonction.FB_PassageClient, BadgeType.BadgeClient);
        }
    }

    /// <summary>
    /// Codage propre à ce projet des numéros de la table BADGE cryptée (colonnes NUM_CRP et LU_CRP),
    /// écrits et relus par ce même code (ce n'est pas un format connu de la table) : chaque octet
    /// est mêlé à une clé et à sa position, puis écrit en deux chiffres hexadécimaux. Un même
    /// texte donne toujours le même code, ce qui permet la recherche par égalité.
    /// </summary>
    public static class CryptageTableBadge
    {
        static readonly byte[] cle = { 0x5A, 0x13, 0xC7, 0x2E, 0x91, 0x64, 0x0B, 0xB8 };

        public static string crypt(string val)
        {
            if (string.IsNullOrEmpty(val)) return "";
            byte[] b = Encoding.UTF8.GetBytes(val);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < b.Length; i++)
                sb.Append(((byte)(b[i] ^ cle[i % cle.Length] ^ i)).ToString("X2"));
            return sb.ToString();
        }

        public static string decrypt(string val)
        {
            if (string.IsNullOrEmpty(val)) return "";
            byte[] b = new byte[val.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = (byte)(Convert.ToByte(val.Substring(2 * i, 2), 16) ^ cle[i % cle.Length] ^ i);
            return Encoding.UTF8.GetString(b);
        }
    }
}
