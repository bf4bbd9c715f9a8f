/*
 * Declares one content object type for each pairing of interpolation mode and value property type,
 * all built through KeyFrameAnimationDescription.CreateType. The step variants derive from
 * StepAnimation and the linear variants from LinearAnimation. There is no linear counterpart to
 * BoolStepAnimation, and no field here uses SplineAnimation. The two vector variants also pass
 * VectorAnimation.Class as an additional base class, so their classes have two bases instead of
 * one.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.Animation
{
    public static class KeyFrameAnimationTypes
    {
        /// <summary>
        /// These static initializers run in declaration order when the class is first used. Reading
        /// KeyFrameAnimationDescription.StepAnimation here forces that class's static fields to be
        /// set first.
        /// </summary>
        public static ContentObjectType BoolStepAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(54918), A.k.oy(54963), A.be.aer,
            KeyFrameAnimationDescription.StepAnimation, A.dd.asy);

        public static ContentObjectType IntStepAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55004), A.k.oy(55049), A.be.aes,
            KeyFrameAnimationDescription.StepAnimation, A.dn.ate);

        public static ContentObjectType LongStepAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55090), A.k.oy(55129), A.be.aet,
            KeyFrameAnimationDescription.StepAnimation, A.dr.atg);

        public static ContentObjectType FloatStepAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55164), A.k.oy(55207), A.be.aeu,
            KeyFrameAnimationDescription.StepAnimation, A.dj.atc);

        public static ContentObjectType DoubleStepAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55246), A.k.oy(55289), A.be.aev,
            KeyFrameAnimationDescription.StepAnimation, A.dg.ata);

        public static ContentObjectType AngleStepAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55328), A.k.oy(55369), A.be.aew,
            KeyFrameAnimationDescription.StepAnimation, A.cx.asn);

        /// <summary>
        /// Passing VectorAnimation.Class sends CreateClass down its two-base branch. It also
        /// triggers VectorAnimation's static constructor if that has not run yet, because Class
        /// must be assigned before it can be read.
        /// </summary>
        public static ContentObjectType VectorStepAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55406), A.k.oy(55449), A.be.aex,
            KeyFrameAnimationDescription.StepAnimation, A.du.ati, VectorAnimation.Class);

        /// <summary>
        /// Reuses the same value property type as IntStepAnimation; only the animation base class
        /// differs.
        /// </summary>
        public static ContentObjectType IntLinearAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55488), A.k.oy(55537), A.be.aey,
            KeyFrameAnimationDescription.LinearAnimation, A.dn.ate);

        public static ContentObjectType LongLinearAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55582), A.k.oy(55625), A.be.aez,
            KeyFrameAnimationDescription.LinearAnimation, A.dr.atg);

        public static ContentObjectType FloatLinearAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55664), A.k.oy(55711), A.be.afa,
            KeyFrameAnimationDescription.LinearAnimation, A.dj.atc);

        public static ContentObjectType DoubleLinearAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55754), A.k.oy(55801), A.be.afb,
            KeyFrameAnimationDescription.LinearAnimation, A.dg.ata);

        public static ContentObjectType AngleLinearAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55844), A.k.oy(55889), A.be.afc,
            KeyFrameAnimationDescription.LinearAnimation, A.cx.asn);

        public static ContentObjectType VectorLinearAnimation = KeyFrameAnimationDescription.CreateType(A.k.oy(55930), A.k.oy(55977), A.be.afd,
            KeyFrameAnimationDescription.LinearAnimation, A.du.ati, VectorAnimation.Class);
    }
}
