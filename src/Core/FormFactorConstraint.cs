/*
 * Pairs one form factor with the proportions and size constraints that apply to it; the setters
 * let each part be replaced after construction.
 */
namespace BrivoTra.Episerver.AdaptiveImages.Core
{
    public class FormFactorConstraint
    {
        public FormFactorConstraint(FormFactor formFactor, IProportions proportionsConstraint, ISizeConstraint sizeConstraint)
        {
            FormFactor = formFactor;
            ProportionsConstraint = proportionsConstraint;
            SizeConstraint = sizeConstraint;
        }

        public FormFactor FormFactor { get; set; }

        public IProportions ProportionsConstraint { get; set; }

        public ISizeConstraint SizeConstraint { get; set; }
    }
}
