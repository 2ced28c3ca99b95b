/*
 * A purse hierarchy whose base computes a balance: payments plus grants plus remise d'ordre, minus
 * consumption and montant, plus the previous balance when enabled. Restaurant purses add aides to
 * that balance and pick prepayment from the regime or the tariff's payment type. Forfait purses
 * read the closing amount once closed and derive the end date of rights in the quarter. Ticket
 * purses use montant as the meal price and turn the balance into a number of meals. Cafet and
 * Frais purses are always active and carry fixed service codes.
 */
using System;


namespace MIVENIX
{
    public abstract class PorteMonnaieBase
    {
        protected PorteMonnaieBase()
        {
        }
        
    }

    public abstract class PorteMonnaie :PorteMonnaieBase
    {
        protected bool FPrepaiement=true;
        protected decimal Fmontant ;
        protected decimal FConsomme;
        protected bool FPrelevementAuto;
        protected decimal fDecouvertAutorise;
        /// <summary>
        /// Chooses which flag IsPrepaiement returns: FPrepaiementRegime when true, FPrepaiement
        /// otherwise.
        /// </summary>
        protected bool frespect_regime = false;
        protected bool FPrepaiementRegime = false;

        /// <summary>
        /// ID de la base
        /// </summary>
        public int IDPorteMonnaie;
        
        /// <summary>
        /// individu associé au porte monnaie
        /// </summary>
        public int Individu;

        /// <summary>
        /// Service associé 1 = restauration , 2 = Photocopie
        /// </summary>
        public int Service;
        
        /// <summary>
        /// annee du porte monnaie
        /// </summary>
        public int Annee;
        
        /// <summary>
        /// Solde antérieur
        /// </summary>
        public decimal Solde_Anterieur ;
        
        /// <summary>
        /// Remise d'ordre Principe
        /// </summary>
        public decimal RemiseOrdre ;

        /// <summary>
        /// Somme payée sur le porte monnaie
        /// </summary>
        public decimal Payed ;

        /// <summary>
        /// Bourses Traité à l'arrivée
        /// </summary>
        public decimal BoursesTraited;

        /// <summary>
        /// Bourses calculé
        /// </summary>
        public decimal BoursesCalcul;
        

        public decimal MontantCloture;

        public bool IsCurrentPorteMonnaie = true;
        public bool AvecSoldeAnterieur = true;

        public abstract bool IsActif();




        protected virtual decimal getmontant() 
        {
            return Fmontant;
        }

        protected virtual void SetMontant(decimal  value) 
        {
            Fmontant = value;
        }

        protected decimal getconsomme() 
        {
           return FConsomme;
        }


        public bool Prepaiement { get { return FPrepaiement; } set { FPrepaiement = value; } }
        
      
        public decimal consomme { get { return getconsomme(); } set { FConsomme = value; } }
        
        public decimal montant { get { return getmontant(); } set { SetMontant(value); } }

        public bool PrelevementAuto { get { return FPrelevementAuto; }  set { FPrelevementAuto = value; } }

        public decimal DecouvertAutorise { get { return this.fDecouvertAutorise; } set { this.fDecouvertAutorise = value; } }

        public bool PrepaiementRegime { get { return FPrepaiementRegime; } set { FPrepaiementRegime = value; } }

        public bool respect_regime { get { return frespect_regime; } set { frespect_regime = value; } }

        public bool IsPrepaiement()
        {
            if (frespect_regime) return FPrepaiementRegime;
            else return FPrepaiement;
        }

        public  decimal getSolde() 
        {

            decimal retour;
            // montant goes through the virtual getmontant, so subclasses change what is
            // subtracted. For example, Payed 100, grants 20, remise 0, consomme 30 and montant 50
            // give 40, plus Solde_Anterieur when AvecSoldeAnterieur is set.
            retour = Payed + GetAllBourses() + this.RemiseOrdre - consomme - montant;
            if (AvecSoldeAnterieur)  retour = retour + Solde_Anterieur;
            return retour;

        }

        public decimal GetAllBourses()
        {
            return BoursesTraited + BoursesCalcul ;
        }
        
    }

    public abstract class PorteMonnaieResto : PorteMonnaie
    {
        /// <summary>
        /// trimestre
        /// </summary>
        public int trimestre;

        /// <summary>
        /// Repas consomme
        /// </summary>
        public int repasConsomme;

        /// <summary>
        /// Somme des aides en centimes 
        /// </summary>
        public decimal Aides;

        /// <summary>
        /// Aides Calcul
        /// </summary>
        public decimal AidesCalcul ;
        
        public bool TarifMultiple;
        public bool TarifExist;
        public decimal quotientFamilialMontant;

        public PorteMonnaieResto()
        {
            // Restaurant purses follow the regime and default to prepayment.
            frespect_regime = true;
            FPrepaiementRegime = true;
        }

        /// <summary>
        /// Hides the non-virtual base getSolde. The aides are included only when the call is made
        /// through a PorteMonnaieResto or derived type; a PorteMonnaie reference uses the base
        /// formula.
        /// </summary>
        public decimal getSolde() 
        {

            decimal retour;
            retour = Payed + BoursesTraited + Aides + BoursesCalcul + AidesCalcul + this.RemiseOrdre - consomme - montant ;
            if (AvecSoldeAnterieur) retour = retour + Solde_Anterieur;
            return retour;

        }

        /// <summary>
        /// The previous balance is taken off only when AvecSoldeAnterieur added it in getSolde.
        /// </summary>
        public decimal getCreance()
        {
            return getSolde() - (AvecSoldeAnterieur ? Solde_Anterieur : 0);
        }

        public bool IsPrepaiement(bool VPrepaiementRegime)
        {
            // The given flag is stored before deciding, so it stays in effect for later
            // IsPrepaiement calls.
            FPrepaiementRegime = VPrepaiementRegime;
            return IsPrepaiement();
        }

        public bool IsPrepaiement(Tarif.PaiementType VPrepaiementRegime)
        {
            if (frespect_regime)
            {
                // Postpaiement gives false and prepaiement gives true. Any other payment type is
                // postpaid when automatic debit is on and prepaid otherwise. Without the regime,
                // the tariff is ignored.
                if ( VPrepaiementRegime == Tarif.PaiementType.postpaiement ) return false;
                else if (VPrepaiementRegime == Tarif.PaiementType.prepaiement ) return true;
                else if (FPrelevementAuto) return false ;
                else return true;
            }
            return FPrepaiement;
        }
   

        public decimal getAllAides()
        {
            return Aides + this.AidesCalcul;
        }

    }



    public class PorteMonnaieForfait : PorteMonnaieResto
    {

        /// <summary>
        /// A closed purse (not current) reads MontantCloture through the montant property.
        /// </summary>
        protected override decimal getmontant()
        {
            if (IsCurrentPorteMonnaie) return  Fmontant ;
            else return this.MontantCloture ; }

        protected decimal FMontantRemisePrincipe;

        protected decimal GetMontantRemisePrincipe()
        {
            // The principle remise is reduced by the remise already granted and floored at zero:
            // 30 against 40 gives 0.
            decimal retour = this.FMontantRemisePrincipe - this.RemiseOrdre;
                   
            if (retour < 0) retour = 0;
            return retour;
        }
        
        public decimal MontantRemisePrincipe { get { return GetMontantRemisePrincipe(); } set { this.FMontantRemisePrincipe = value; } }
    
        public decimal RemiseOrdreMvt ;
        public decimal NJoursRemiseOrdreMvt;

        public  System.DateTime GetFinDroits(TrimestreInfo vTrimestreInfo) 
        {
         
            int vNbreJours=0;
            // Dates come from the static TrimestreInfo.trimestreInfo, which must have been loaded.
            // Closed or postpaid purses get the quarter start, and a prepaid purse with a zero
            // amount gets the quarter end.
            DateTime VFinDroit =  TrimestreInfo.trimestreInfo.Debut  ;
            if (IsCurrentPorteMonnaie)
            {
                if (IsPrepaiement())
                {
                    if (Fmontant != 0)
                    {
                        vNbreJours = TrimestreInfo.trimestreInfo.Fin.Subtract(TrimestreInfo.trimestreInfo.Debut).Days;
                        // The fraction of the quarter covered is (amount + balance + overdraft) /
                        // amount, and the balance already subtracts the amount. For example, an
                        // amount of 300 with 150 paid gives a balance of -150, so 0.5 of a 90-day
                        // quarter ends rights 45 days after the start. The result is then clamped
                        // to the quarter.
                        VFinDroit = TrimestreInfo.trimestreInfo.Debut.AddDays((double)((Fmontant + this.getSolde() + this.DecouvertAutorise) / Fmontant) * vNbreJours);
                        if (VFinDroit > TrimestreInfo.trimestreInfo.Fin) VFinDroit = TrimestreInfo.trimestreInfo.Fin;
                        if (VFinDroit < TrimestreInfo.trimestreInfo.Debut) VFinDroit = TrimestreInfo.trimestreInfo.Debut;
                    }
                    else VFinDroit = TrimestreInfo.trimestreInfo.Fin;
                }
            }
            return VFinDroit;
        }

        public override bool IsActif()
        {
            return (this.montant != 0) || (this.getSolde() != 0);
        }


        public bool IsReconstate()
        {
            return false;
        }
    }

    public class PorteMonnaieTicket : PorteMonnaieResto
    {
        /// <summary>
        /// The montant property sets the meal price (montantUnitaire), not an amount due.
        /// </summary>
        protected override void SetMontant(decimal value)
        {
            // Fmontant is left untouched, so the montant that getSolde subtracts is still
            // Fmontant, not this price.
            this.montantUnitaire = value;
        }

        public decimal ConsommeRemisePrincipe ;

        public decimal montantUnitaire;
    

        public int GetCreditRepas()
        {
            return GetCreditRepas(0);
        }

        public int GetCreditRepas(decimal excedentBourse)
        {
            decimal solde, prix;
            int retour = 0;
            // -1 signals multiple tariffs, where no single meal price applies.
            if (TarifMultiple) return -1;
            
            if (IsCurrentPorteMonnaie) 
            {
                solde = getSolde() + this.DecouvertAutorise + excedentBourse ;
                
                
                prix = montantUnitaire;
                // A positive family-quotient amount below the unit price replaces it.
                if ((quotientFamilialMontant > 0) && (quotientFamilialMontant < montantUnitaire)) prix = quotientFamilialMontant;
                
                if ((prix != 0) & (solde > 0))
                {
                    decimal val = solde / prix;
                    // Truncates to whole meals: balance 10 plus overdraft 2 at a price of 3.5
                    // gives 12 / 3.5, which is 3 meals. A zero price, a non-positive balance or a
                    // purse that is not current gives 0.
                    retour = (int)val;
                }
            }
            
            return retour;
        }

        public override bool IsActif()
        {
            return  (this.montantUnitaire != 0) || (this.getSolde() != 0);
        }
    }

    public class PorteMonnaieCafet : PorteMonnaie
    {
        public PorteMonnaieCafet()
        {
            this.Service = 5;
        }
        public override bool IsActif()
        {
            return true;
        }
    }

    public class PorteMonnaieFrais : PorteMonnaie
    {
        public PorteMonnaieFrais()
        {
            this.Service = 2;
        }
        public override bool IsActif()
        {
            return true;
        }
    }


}
