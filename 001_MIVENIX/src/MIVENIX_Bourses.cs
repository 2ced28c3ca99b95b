/*
 * Works out how bursaries, aid and percentage reductions apply to a person's balances. Ventilation
 * caps the bursary to deduct by the remaining allowance and spreads it over the negative forfait,
 * ticket and fees balances. It then sends the leftover either onto a balance or into the amount to
 * pay out, and ventilerAides spreads aid over the same balances. RemisePrincipe, QuotientBourse
 * and ReductionBourses each start from forfait plus ticket consumption, optionally minus the
 * bursary, and take percentages of that base. All inputs are plain fields set by the caller.
 */
using System;
using MIVENIXCommon;

namespace MIVENIX
{
    internal class Ventilation
    {
        /// <summary>
        /// The bursary still to spread during VentilerBourses. It is set from BourseADeduire and
        /// the allowance, lowered by each GetVentilation call and reset to 0 at the end.
        /// </summary>
        decimal ResteBourseDeduit;
        public decimal BourseADeduire;
        public decimal BourseAPayer;
        public decimal TotalAides;
        public decimal TotalAidesTicketRepas;
        public decimal DejaPayer;
        public decimal DejaDeduit;
        /// <summary>
        /// DeductionLimit and DeductionForced are ceilings compared with DejaDeduit. The first one
        /// with room left applies, and DeductionForced also bounds the deduction when PayerExcedant
        /// is set.
        /// </summary>
        public decimal DeductionLimit;
        public decimal DeductionForced;
        public bool PayerExcedant;
        public bool PayerFrais;
        public decimal SoldeForfait;
        public decimal Soldeticket;
        public decimal SoldeFrais;
        public bool ForfaitActif;
        public bool TicketActif;
        public bool FraisActif;
        public decimal VentilOnForfait;
        public decimal VentilOnTicket;
        public decimal VentilOnFrais;
        public decimal ExcedentPayable;
        public decimal ExcedentAides;
        public decimal AidesOnForfait;
        public decimal AidesOnTicket;

        decimal getResteAPayer()
        {
            // The amount still to be paid out: the bursary to pay plus whatever VentilerBourses
            // left as payable excess.
            return BourseAPayer + ExcedentPayable;
        }
        decimal getTotalPayer()
        {
            return getResteAPayer() + DejaPayer;
        }

        public decimal getNewSoldeForfait()
        {
            return SoldeForfait + VentilOnForfait + AidesOnForfait;
        }

        public decimal getnewSoldeTicket()
        {
            return Soldeticket + VentilOnTicket + AidesOnTicket;
        }
        public decimal getnewSoldeFrais()
        {
            return SoldeFrais + VentilOnFrais;
        }

        public decimal GetTotalBourse() { return BourseADeduire + BourseAPayer; }

        public decimal TotalDeduit()
        {
            return VentilOnForfait + VentilOnTicket + VentilOnFrais;
        }

        /// <summary>
        /// Covers a negative balance from what is left. It returns the smaller of |SoldeIn| and
        /// ResteBourseDeduit and lowers ResteBourseDeduit by that amount; a zero or positive
        /// balance takes nothing. Example: with Reste 70 and a balance of -50, it returns 50 and
        /// leaves 20.
        /// </summary>
        private decimal GetVentilation(decimal SoldeIn)
        {
            decimal montant = 0, Deduit = 0;
            if (SoldeIn < 0)
            {
                if (System.Math.Abs(SoldeIn) > ResteBourseDeduit)
                    montant = ResteBourseDeduit;
                else
                    montant = System.Math.Abs(SoldeIn);
                Deduit = montant;
                ResteBourseDeduit -= montant;

                return Deduit;
            }
            else
                return 0;
        }

        public void VentilerBourses()
        {
            decimal montant = 0, Deduit = 0;

            // Room left under the limit; Math.Abs changes nothing here because the difference is
            // already positive. Example: limit 100, 30 already deducted and a bursary of 90 give
            // Reste 70 and montant 20 above the limit.
            if ((DeductionLimit - DejaDeduit) > 0)
            {
                if (BourseADeduire > System.Math.Abs(DeductionLimit - DejaDeduit))
                {
                    montant = BourseADeduire - (DeductionLimit - DejaDeduit);
                    ResteBourseDeduit = DeductionLimit - DejaDeduit;
                }
                else
                {
                    ResteBourseDeduit = BourseADeduire;
                }
            }
            else if ((DeductionForced - DejaDeduit) > 0)
            {
                // Used only when the limit has no room left. When neither ceiling has room, the
                // whole bursary is available for deduction.
                if (BourseADeduire > System.Math.Abs(DeductionForced - DejaDeduit))
                {
                    montant = BourseADeduire - (DeductionForced - DejaDeduit);
                    ResteBourseDeduit = DeductionForced - DejaDeduit;
                }
                else
                {
                    ResteBourseDeduit = BourseADeduire;
                }
            }
            else
            {
                ResteBourseDeduit = BourseADeduire;
            }

            // When no balance is active, the ticket is switched on, and the caller sees this
            // change through the public field.
            if (TicketActif == false && ForfaitActif == false && FraisActif == false)
                TicketActif = true;

            // Negative balances are covered in this order: forfait, ticket, then fees, with fees
            // only when PayerFrais is false. Each assignment replaces any earlier VentilOn value.
            if (ResteBourseDeduit > 0 && ForfaitActif == true)
            {
                VentilOnForfait = GetVentilation(SoldeForfait);
            }
            if (ResteBourseDeduit > 0 && TicketActif == true)
            {
                VentilOnTicket = GetVentilation(Soldeticket);
            }
            if (ResteBourseDeduit > 0 && FraisActif == true && PayerFrais == false)
            {
                VentilOnFrais = GetVentilation(SoldeFrais);
            }

            // Without PayerExcedant, the leftover plus the amount above the ceiling is still
            // deducted, onto a balance chosen below.
            if (PayerExcedant == false)
                Deduit = ResteBourseDeduit + montant;
            else
            {
                // With PayerExcedant, the forced ceiling minus what was just spread decides how
                // much more may be deducted, and the remainder becomes payable. Example: forced
                // 100, nothing deducted before, bursary 150 gives Reste 100 and montant 50.
                // Forfait -30 and ticket -20 take 50, so Deduit is 50, the ticket later gets 50
                // more and ExcedentPayable rises by 50.
                if (((DeductionForced - DejaDeduit) > 0) && (PayerExcedant == true) && (ResteBourseDeduit > 0))
                {
                    if (ResteBourseDeduit > ((DeductionForced - DejaDeduit) - (TotalDeduit())))
                    {
                        Deduit = ((DeductionForced - DejaDeduit) - (TotalDeduit()));
                        ExcedentPayable = (ResteBourseDeduit - Deduit);

                    }
                    else
                        Deduit = ResteBourseDeduit;


                }
                else
                    ExcedentPayable = ResteBourseDeduit;


                // ExcedentPayable is not reset at the start of this method, so in the branch that
                // does not assign it, its earlier value carries into this sum.
                ExcedentPayable = ExcedentPayable + montant;
            }
            ResteBourseDeduit = 0;

            // The leftover goes to the ticket if active, else the forfait if active, else the
            // payable excess. It is not capped by the balance, so it can push that balance above
            // zero.
            if (Deduit > 0)
            {
                if (TicketActif == true)
                {
                    VentilOnTicket += Deduit;
                    Deduit = 0;
                }
                else
                {
                    if (ForfaitActif == true)
                    {
                        VentilOnForfait += Deduit;
                        Deduit = 0;
                    }
                    else
                        ExcedentPayable += Deduit;
                }
            }

        }

        /// <summary>
        /// Spreads TotalAides. When forfait and ticket are both active, the forfait only gets
        /// enough to bring a negative balance to zero, and the ticket gets the rest plus
        /// TotalAidesTicketRepas. With the forfait active and the ticket not, the forfait gets all
        /// of TotalAides. Example: aid 80, forfait -50 and meal aid 10 give 50 to the forfait and
        /// 40 to the ticket.
        /// </summary>
        public void ventilerAides()
        {
            decimal montant = 0, Deduit = 0;
            // Whatever no active balance takes stays in ExcedentAides. Unlike VentilerBourses,
            // this method switches no balance on.
            ExcedentAides = TotalAides;

            if (ExcedentAides > 0 && ForfaitActif == true)
            {
                if (TicketActif == true)
                {
                    if (SoldeForfait < 0)
                    {
                        if (System.Math.Abs(SoldeForfait) > TotalAides)
                            montant = ExcedentAides;
                        else
                            montant = System.Math.Abs(SoldeForfait);
                    }
                }
                else
                    montant = ExcedentAides;

                AidesOnForfait = montant;

                ExcedentAides -= montant;

                // The balances themselves are raised here, so a later VentilerBourses call works
                // on balances that already include the aid.
                SoldeForfait += AidesOnForfait;
            }

            if ((ExcedentAides > 0 ||  TotalAidesTicketRepas > 0) && TicketActif == true)
            {
                    AidesOnTicket = ExcedentAides + TotalAidesTicketRepas;
                    ExcedentAides = 0;

                    Soldeticket += AidesOnTicket;

            }
        }


        public decimal ResteAPayer { get { return getResteAPayer(); } }

        public decimal TotalPayer { get { return getTotalPayer(); } }

    }

    internal class RemisePrincipe
    {
        private decimal FSommeBourse;
        private decimal FConsommeTicket;
        private decimal FMontantForfait;
        private int FTauxRemise;
        private decimal FSommeRestantDue;
        private bool FPayer;

        public decimal SommeBourse
        {
            set
            { FSommeBourse = value; }
        }

        public decimal ConsommeTicket
        {
            get { return FConsommeTicket; }
            set
            { FConsommeTicket = value; }
        }

        public decimal MontantForfait
        {
            get { return FMontantForfait; }
            set
            { FMontantForfait = value; }
        }

        public int TauxRemise
        {
            get { return FTauxRemise; }
            set
            { FTauxRemise = value; }
        }

        public bool Payer
        {
            get { return FPayer; }
            set { FPayer = value; }
        }

        public decimal getRemise()
        {
            // The amount due is forfait plus ticket minus bursary. The discount is TauxRemise
            // percent of it, unrounded, and 0 when nothing is due. Example: 100 + 50 - 30 = 120 at
            // 10% gives 12.
            FSommeRestantDue = FMontantForfait + FConsommeTicket - FSommeBourse;

            if (FSommeRestantDue > 0)
            {
                return (Convert.ToDecimal(FTauxRemise) / 100) * FSommeRestantDue;
            }
            else return 0;
        }
    }

    /// <summary>
    /// Classe de base pour les quotients familiaux et les taux de reduction.
    /// </summary>
    internal class QuotientBourseBase
    {
        protected decimal FSommeBourse;
        protected decimal FConsommeTicket;
        protected decimal FMontantForfait;

        /// <summary>
        /// The amount left after the last calculation, read back through SommeRestantDue.
        /// </summary>
        protected decimal FSommeRestantDue;

        protected bool FPayer;

        /// <summary>
        /// When true, the bursary is not subtracted from the base the percentages are taken from.
        /// </summary>
        protected bool FQuotientBeforeDeductionBourse;

        public decimal SommeRestantDue { get { return FSommeRestantDue; } }



        /// <summary>
        /// Get or set if payment has to be done or only calculate montant.
        /// </summary>
        public bool Payer
        {
            get { return FPayer; }
            set
            { FPayer = value; }
        }

        /// <summary>
        /// Set if quotient familial is calcuated before deduction of bourse.
        /// </summary>
        public bool QuotientBeforeDeductionBourse { set { FQuotientBeforeDeductionBourse = value; } }

        /// <summary>
        /// Set amount of bourse points.
        /// </summary>
        public decimal SommeBourse
        {
            set
            { FSommeBourse = value; }
        }

        /// <summary>
        /// Get or set sum of consumation ticket.
        /// </summary>
        public decimal ConsommeTicket
        {
            get { return FConsommeTicket; }
            set
            { FConsommeTicket = value; }
        }

        /// <summary>
        /// Get or set amount of money of forfait. 
        /// </summary>
        public decimal MontantForfait
        {
            get { return FMontantForfait; }
            set
            { FMontantForfait = value; }
        }

    }
    internal class QuotientBourse : QuotientBourseBase
    {
        protected decimal FQuotient1;
        protected decimal FQuotient2;
        protected decimal FQuotient3;
        protected decimal FQuotient4;
        protected decimal fMt1;
        protected decimal fMt2;
        protected decimal fMt3;
        protected decimal fMt4;

        public decimal Quotient1
        {
            get { return FQuotient1; }
            set
            { FQuotient1 = value; }
        }

        public decimal Quotient2
        {
            get { return FQuotient2; }
            set
            { FQuotient2 = value; }
        }

        public decimal Quotient3
        {
            get { return FQuotient3; }
            set
            { FQuotient3 = value; }
        }

        public decimal Quotient4
        {
            get { return FQuotient4; }
            set
            { FQuotient4 = value; }
        }

        public decimal getMontantTotal()
        {
            return fMt1 + fMt2 + fMt3 + fMt4;
        }

        /// <summary>
        /// Applies up to four percentages in turn, each to what remains after the previous one,
        /// rounding each amount with MIVENIX_Common.RoundCurrency. Example: base 200 with Quotient1
        /// 10 and Quotient2 50 gives 20 and then 90, leaving 90; getMontantTotal then returns 110.
        /// </summary>
        public void  CalculMontants()
        {


            FSommeRestantDue = FMontantForfait + FConsommeTicket;

            if (!FQuotientBeforeDeductionBourse)
                FSommeRestantDue -= FSommeBourse;

            // Cleared first so that a step skipped below does not keep an amount from an earlier
            // call.
            fMt1 = 0;
            fMt2 = 0;
            fMt3 = 0;
            fMt4 = 0;

            // A step is skipped when its percentage is not positive or nothing remains due, so a
            // step that drives the remainder to zero or below stops all later ones.
            if (FSommeRestantDue > 0 && FQuotient1 > 0)
            {
                fMt1 = MIVENIX_Common.RoundCurrency((FQuotient1 / 100) * FSommeRestantDue);
                FSommeRestantDue -= fMt1;
            }

            if (FSommeRestantDue > 0 && FQuotient2 > 0)
            {
                fMt2 = MIVENIX_Common.RoundCurrency((FQuotient2 / 100) * FSommeRestantDue);
                FSommeRestantDue -= fMt2;
            }

            if (FSommeRestantDue > 0 && FQuotient3 > 0)
            {
                fMt3 = MIVENIX_Common.RoundCurrency((FQuotient3 / 100) * FSommeRestantDue);
                FSommeRestantDue -= fMt3;
            }

            if (FSommeRestantDue > 0 && FQuotient4 > 0)
            {
                fMt4 = MIVENIX_Common.RoundCurrency((FQuotient4 / 100) * FSommeRestantDue);
                FSommeRestantDue -= fMt4;
            }

            


        }

    }


    /// <summary>
    /// reductions bourses.
    /// </summary>
    internal class ReductionBourses : QuotientBourseBase
    {
        #region Members
        private int FReductionID;
        // reduction en %
        private decimal FReductionPourcent;
        // montant de la reduction a payé
        private decimal FReductionMontant;
        // description de la reduction
        private string FDesignation;
        #endregion
        #region Properties Get Set
        public int ReductionID
        {
            get { return FReductionID; }
            set { FReductionID = value; }
        }

        public decimal ReductionPourcent
        {
            get { return FReductionPourcent; }
            set
            { FReductionPourcent = value; }
        }

        public string Designation
        {
            get { return FDesignation; }
            set
            { FDesignation = value; }
        }


        #endregion

        /// <summary>
        /// Return mount for reduction.
        /// </summary>
        /// <returns>Amount.</returns>
        public decimal GetMontant()
        {
            // Returns 0 until CalculMontant has run, and after that the amount from its last run.
            return FReductionMontant;
        }

        /// <summary>
        /// Calculate amount for reduction.
        /// </summary>
        public void CalculMontant()
        {
           
            // Uses the same base as QuotientBourse.CalculMontants, with a single percentage.
            // Example: forfait 80 plus ticket 20 minus a bursary of 40 gives 60; at 25% the
            // reduction is 15 and 45 remains.
            FSommeRestantDue = FMontantForfait + FConsommeTicket;

            if (!FQuotientBeforeDeductionBourse)
                FSommeRestantDue -= FSommeBourse;

            FReductionMontant = 0;

            if (FSommeRestantDue > 0 && FReductionPourcent > 0)
            {
                FReductionMontant = MIVENIX_Common.RoundCurrency((FReductionPourcent / 100) * FSommeRestantDue);
                FSommeRestantDue -= FReductionMontant;
            }

          
            

        }

        
    }

   
}
