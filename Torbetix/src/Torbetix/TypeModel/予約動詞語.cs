/*
 * Reserved verb word: a conjugated verb tied to a ReservedVerbs kind. Besides what its base class
 * reports, it accepts a fixed set of extra particles and formal complements given at construction,
 * and its code-assist visibility depends only on ShowInCodeAssist.
 */
using System;
using System.Collections.Generic;
using Torbetix;
using Torbetix.TypeModel;

namespace Torbetix.TypeModel
{
    [非表示]
    public class 予約動詞語 : 活用動詞語
    {
        public readonly ReservedVerbs VerbType;
        private readonly string[] particles;
        private readonly string[] complements;
        private bool showInCodeAssist = true;

        internal 予約動詞語(ReservedVerbs eType, string verb, string verbShort, string yomi, string[] particles, string[] complements, OverloadCollection overloads) : base(verb, verbShort, yomi, overloads)
        {
            this.VerbType = eType;
            this.particles = particles;
            // Null complements become an empty array, so HasFormComplement and
            // GetFormalComplements never see null.
            this.complements = complements == null ? new string[0] : complements;
        }

        /// <summary>
        /// The base check runs first. The extra particles are tried only when it fails.
        /// </summary>
        internal override bool ContainsParticle(string na)
        {
            if( base.ContainsParticle(na) )
                return true;

            return Array.IndexOf(particles, na) != -1;
        }

        internal override bool HasFormComplement(string rc)
        {
            if( base.HasFormComplement(rc) )
                return true;

            return Array.IndexOf(this.complements, rc) != -1;
        }

        public override bool IsReserved()
        {
            return true;
        }

        internal override bool IsReservedVerb(ReservedVerbs sMethodType)
        {
            return this.VerbType == sMethodType;
        }

        /// <summary>
        /// The target is ignored. The result depends only on ShowInCodeAssist, which starts true.
        /// </summary>
        public override bool IsVisible(VisibilityTarget target)
        {
            return this.ShowInCodeAssist;
        }

        public override void EnumerateParticles(List<string> list)
        {
            base.EnumerateParticles(list);

            // Extra particles are appended after the base ones, skipping any already in the list,
            // so each appears once.
            for( int i = 0; i < this.particles.Length; ++i ) {
                string s = this.particles[i];
                if( !list.Contains(s) )
                    list.Add(s);
            }
        }

        public string[] GetFormalComplements()
        {
            return this.complements;
        }

        public bool ShowInCodeAssist
        {
            get { return this.showInCodeAssist; }
            set { this.showInCodeAssist = value; }
        }
    }
}
