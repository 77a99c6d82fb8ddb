/*
 * Ranks the result of matching a call against one procedure overload. State holds the match
 * category, and the flags and counters act as tie-breakers in CompareTo. The overload resolvers
 * treat a CompareTo result of 1 as a new best, 0 as a tie to keep and -1 as a candidate to drop.
 */
using Torbetix.TypeModel;

namespace Parsing
{
    internal struct MatchResult
    {
        internal MatchState State;
        internal int Distance;
        internal int Depth;
        internal bool IsPrecise;
        internal bool IsVariantMatch;
        internal bool ReturnsBoolean;

        /// <summary>
        /// Only PerfectMatch and Match count as success; MissingOne, Mismatch and every other state
        /// do not.
        /// </summary>
        internal bool IsSuccess => IsSuccessState(State);

        internal static bool IsSuccessState(MatchState state)
        {
            return state == MatchState.PerfectMatch || state == MatchState.Match;
        }

        /// <summary>
        /// The first difference found decides, in this order: variant flag, then precision within
        /// equal states, then state category, then ReturnsBoolean, then the larger Distance or
        /// Depth gives 1. For example, two Match results that agree on every flag, with Distance 3
        /// against 1, return 1 for the one with 3.
        /// </summary>
        internal int CompareTo(MatchResult other)
        {
            MatchState otherState = other.State;
            if (otherState == default(MatchState))
            {
                return 1;
            }

            if (other.IsVariantMatch != IsVariantMatch)
            {
                return IsVariantMatch ? 1 : -1;
            }

            if (State == otherState)
            {
                if (IsPrecise && !other.IsPrecise)
                {
                    return -1;
                }
                if (other.IsPrecise && !IsPrecise)
                {
                    return 1;
                }
            }

            switch (State)
            {
                case MatchState.PerfectMatch:
                    if (otherState == MatchState.Match)
                    {
                        return 1;
                    }
                    if (otherState != MatchState.PerfectMatch)
                    {
                        return -1;
                    }
                    break;
                case MatchState.Match:
                    if (otherState != MatchState.Match)
                    {
                        return -1;
                    }
                    break;
                // A non-success state never outranks anything: it ties only with its own category
                // and otherwise gives -1.
                case MatchState.MissingOne:
                    return otherState == MatchState.MissingOne ? 0 : -1;
                default:
                    return otherState == MatchState.Mismatch ? 0 : -1;
            }

            if (ReturnsBoolean != other.ReturnsBoolean)
            {
                return ReturnsBoolean ? 1 : -1;
            }

            if (Distance != other.Distance)
            {
                return Distance > other.Distance ? 1 : -1;
            }

            if (Depth != other.Depth)
            {
                return Depth > other.Depth ? 1 : -1;
            }

            return 0;
        }

        public override string ToString() => State.ToString();
    }
}
