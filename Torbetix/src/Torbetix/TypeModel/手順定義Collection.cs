/*
 * Holds procedure definitions and finds which of them, or which 動詞語 words, match a verb string.
 * Both FindIndices overloads compare noun-form entries with NamingComparer.Default and all other
 * entries with KanaHelper.MatchesKanaChars. Both return the indices of every match in list order.
 * AddMatching uses the method version to copy matching definitions into an overload collection.
 */
using System;
using System.Collections.Generic;
using Torbetix;
using Torbetix.TypeModel;
using Parsing;

namespace Torbetix.TypeModel
{
    /// <summary>
    /// 手順定義のコレクション
    /// </summary>
    public class 手順定義Collection : List<手順定義>
    {
        /// <summary>
        /// Returns false when nothing matches. Otherwise it adds each matching definition whose
        /// signature is not already in os, and returns true even if every match was skipped as a
        /// duplicate.
        /// </summary>
        internal bool AddMatching(string verb, OverloadCollection os)
        {
            List<int> nums = FindIndices(this, verb);
            if( nums.Count == 0 )
                return false;
            for( int i = 0; i < nums.Count; ++i ) {
                手順定義 method = this[nums[i]];
                if( !os.HasEqualSignature(method) ) {
                    os.Add(method);
                }
            }
            return true;
        }

        internal static List<int> FindIndices(List<手順定義> methods, string verb)
        {
            bool exact = false;
            List<int> iexact = new List<int>();
            char[] verbs = verb.ToCharArray();
            for( int i = 0; i < methods.Count; ++i ) {
                手順定義 method = methods[i];

                // Each of a method's names is tried. The break after a match means a method's
                // index is added at most once.
                for( int j = 0; j < method.Verbs.Length; ++j ) {
                    string name = method.Verbs[j];
                    // Noun-form names are never kana-matched. A name that is not equal under
                    // NamingComparer just moves on to the method's next name.
                    if( method.IsNounForm ) {
                        if( NamingComparer.Default.Equals(name, verb) ) {
                            if( !exact ) {
                                iexact.Clear();
                            }
                            iexact.Add(i);
                            exact = true;
                            break;

                        } else {
                            continue;
                        }
                    }

                    // Both branches add the index on a match. The list is still empty while exact
                    // is false, so the result is every matching index in order.
                    if( exact ) {
                        if( KanaHelper.MatchesKanaChars(verbs, name) ) {
                            iexact.Add(i);
                            break;
                        }
                    } else {
                        if( KanaHelper.MatchesKanaChars(verbs, name) ) {
                            iexact.Clear();
                            iexact.Add(i);
                            exact = true;
                            break;
                        }
                    }
                }
            }

            return iexact;
        }

        /// <summary>
        /// Same matching as the overload above, applied to each word's ShortName and its
        /// Overloads.IsNounForm. Each word is compared once, by short name, rather than by every
        /// name.
        /// </summary>
        internal static List<int> FindIndices(List<動詞語> verbs, string verb)
        {
            bool exact = false;
            List<int> iexact = new List<int>();
            char[] names = verb.ToCharArray();
            for( int i = 0; i < verbs.Count; ++i ) {
                動詞語 bag = verbs[i];

                // noun processor
                if( bag.Overloads.IsNounForm ) {
                    if( NamingComparer.Default.Equals(bag.ShortName, verb) ) {
                        if( !exact ) {
                            iexact.Clear();
                        }
                        iexact.Add(i);
                        exact = true;
                        // A matched noun word is recorded and the loop moves to the next word. The
                        // kana comparison below applies only to non-noun words.
                        continue;

                    } else {
                        continue;
                    }
                }

                // normal processor
                if( exact ) {
                    if( KanaHelper.MatchesKanaChars(names, bag.ShortName) ) {
                        iexact.Add(i);
                    }
                } else {
                    if( KanaHelper.MatchesKanaChars(names, bag.ShortName) ) {
                        iexact.Clear();
                        iexact.Add(i);
                        exact = true;
                    }
                }
            }

            return iexact;
        }
    }
}
