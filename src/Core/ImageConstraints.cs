/*
 * A list of form-factor constraints; Get returns the first entry for a form factor, or null.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrivoTra.Episerver.AdaptiveImages.Core
{
    public class ImageConstraints : List<FormFactorConstraint>
    {
        public FormFactorConstraint Get(FormFactor formFactor)
        {
            return this.FirstOrDefault(x => x.FormFactor == formFactor);
        }
    }
}
