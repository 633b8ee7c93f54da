    /*
     * Runs a morale check on a group of units as soon as it is constructed and leaves the tallies
     * in its public fields. Unbroken leaders that are not KIA are checked first, ordered by
     * leadership DRM, and the first leader in that order lends its DRM to every other unit it
     * checks. A leader that ends up broken, wounded or KIA is removed from the order before the
     * next check. Broken leaders and non-leader units are checked last, using whichever leader is
     * still first.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class MoraleCheck
    {
        /// <summary>
        /// The constructor fills these counters, so they are final once construction returns.
        /// resultingUnits collects each unit produced by a reduction.
        /// </summary>
        public int unitsPinned;
        public int unitsBroken;
        public int unitsReduced;
        public int unitsEliminated;
        public List<Unit> resultingUnits;

        private List<Leader> leaders;
        private List<Unit> otherUnits;

        private List<Unit> units;
        private int number;
        private bool leadershipDRMApplies;
        private DiceRoll diceRoll;

        public MoraleCheck(List<Unit> units_, int number_, bool leadershipDRMApplies_ = true)
        {
            units = units_;
            number = number_;
            leadershipDRMApplies = leadershipDRMApplies_;

            Init();
        }

        /// <summary>
        /// This constructor never assigns leadershipDRMApplies, so it stays false and checks with a
        /// supplied dice roll never add a leadership DRM.
        /// </summary>
        public MoraleCheck(DiceRoll diceRoll_, List<Unit> units_, int number_)
        {
            units = units_;
            number = number_;
            diceRoll = diceRoll_;

            Init();
        }

        private void Init()
        {
            unitsPinned = 0;
            unitsBroken = 0;
            unitsReduced = 0;
            unitsEliminated = 0;
            resultingUnits = new List<Unit>();
            leaders = new List<Leader>();
            otherUnits = new List<Unit>();

            PerformMoraleCheck();
        }

        // Performs morale checks on all units.
        private void PerformMoraleCheck()
        {
            List<Leader> sortedLeaders = new List<Leader>();

            // Separate leaders from other units and sort given leaders by LDR (buddy -> good)
            foreach (Unit u in units)
            {
                if (!u.isKIA)
                {
                    if (u.Is(typeof(Leader)))
                    {
                        Leader l = (Leader)u;
                        if (l.isBroken)
                        {
                            otherUnits.Add(l);
                        }
                        else
                        {
                            AddLeaderSorted(l, sortedLeaders);
                        }
                    }
                    else
                    {
                        otherUnits.Add(u);
                    }
                }
            }            
            
            // Check all leaders first (and their attached units) to get worst Bn/Ldr 
            leaders = sortedLeaders;            
            foreach (Leader leader in leaders.ToArray()) // Interval immutibilty
            {                
                MoraleCheckResult mcr = GetMoraleCheckResult(leader);

                // Remove a leader from the unit with the leadership DRM if DRM leader is KIA or broken and check new leadership DRM
                if (leader.isBroken || leader.isWounded || leader.isKIA)
                {
                    // The list is rebuilt rather than edited, which keeps it sorted. The loop
                    // still walks its original snapshot, so every leader is checked once.
                    sortedLeaders = new List<Leader>();                    
                    foreach (Leader otherLeader in leaders.ToArray())
                    {
                        if (otherLeader != leader)
                        {
                            AddLeaderSorted(otherLeader, sortedLeaders);
                        }
                    }
                    leaders = sortedLeaders;
                }
            }

            foreach (Unit otherUnit in otherUnits)
            {
                GetMoraleCheckResult(otherUnit);
            }
        }

        private MoraleCheckResult GetMoraleCheckResult(Unit u)
        {
            bool isAlreadyBroken = u.isBroken;
            bool isAlreadyPinned = u.isPinned;

            MoraleCheckResult mcr = (diceRoll == null ? u.MoraleCheck(number + GetLeadershipDRM(u)) : u.MoraleCheck(diceRoll, number + GetLeadershipDRM(u)));
            // These outcomes exclude each other in this order. For example, a pinned unit that
            // becomes broken counts only as broken, and a unit that was already broken and stays
            // broken adds nothing.
            if (u.isKIA && mcr.resultingUnitOfCR == null) // eliminated as result
            {
                unitsEliminated++;
            }
            else if (u.isBroken && !isAlreadyBroken)
            {
                unitsBroken++;
            }
            else if (u.isPinned && !isAlreadyPinned)
            {
                unitsPinned++;
            }
            // Reduction is counted separately, so a reduced unit can also count as broken or
            // pinned.
            if (mcr.resultingUnitOfCR != null)
            {
                unitsReduced++;
                resultingUnits.Add(mcr.resultingUnitOfCR);
            }
            return mcr;
        }

        private int GetLeadershipDRM(Unit u)
        {
            int leadershipDRM = 0;
            // A leader never uses its own DRM. Because the list is sorted, leaders[0] is checked
            // first and gets 0.
            if (leadershipDRMApplies && leaders.Count > 0 && leaders[0] != u)
            {
                leadershipDRM = leaders[0].GetLeadershipDRM();

                // Rule 26.2.1: Lose Concealment
                if (leaders[0].IsConcealed())
                {
                    leaders[0].Unconceal();
                }
            }
            return leadershipDRM;
        }

        private void AddLeaderSorted(Leader l, List<Leader> leaders_)
        {
            if (leaders_.Count == 0)
            {
                leaders_.Add(l);
            }
            else
            {
                int i = 0;
                foreach (Leader leader in leaders_.ToArray())
                {
                    // Strict less-than puts a new leader after any with equal DRM, so ties keep
                    // their arrival order. For example, with DRMs [-2,0,1], adding -1 inserts at
                    // index 1. Adding 2 finds no larger value, leaves i at 3 and is appended.
                    if (l.GetLeadershipDRM() < leader.GetLeadershipDRM())
                    {
                        leaders_.Insert(i, l);
                        break;
                    }
                    i++;
                }
                if (i == leaders_.Count)
                {
                    leaders_.Add(l);
                }
            }
        }
    }
