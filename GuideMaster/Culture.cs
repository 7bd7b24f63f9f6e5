using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace GuideMaster
{
    public static class Culture
    {
        /// <summary>
        /// Gets the available cultures for which the ResourceManager has a ResourceSet.
        /// </summary>
        /// <param name="neutralCulturesOnly">if set to <c>true</c> return only neutral culture names</param>
        /// <returns></returns>
        /// <remarks>The invariant culture is not returned; the software expects that an invariant resource is always available in the Properties.Resource.resx file.</remarks>
        public static IEnumerable<CultureInfo> GetAvailableCultures(bool neutralCulturesOnly = false)
        {
            List<CultureInfo> cultures = new List<CultureInfo>();
            var resourceManager = new ResourceManager(typeof(Properties.Resource));
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                if (!neutralCulturesOnly || culture.IsNeutralCulture) // if only neutral cultures are required, check if current culture is neutral
                {
                    try
                    {
                        // The invariant culture is skipped because the base Resource.resx always
                        // provides a resource set for it, so it would always be listed.
                        if (culture.Equals(CultureInfo.InvariantCulture))
                            continue;
                        // tryParents is false, so only cultures with their own resource set count.
                        // A culture that would merely fall back to its parent or to the base
                        // resources is not listed.
                        if (resourceManager.GetResourceSet(culture, true, false) != null)
                            cultures.Add(culture);
                    }
                    catch (CultureNotFoundException)
                    {
                        // ignore that culture
                    }
                }
            }

            // English is appended after the loop without a resource check. If an "en" resource set
            // also exists, "en" appears twice.
            CultureInfo englishCulture = CultureInfo.GetCultureInfo("en");
            if (englishCulture != null)
                cultures.Add(englishCulture);


            return cultures;
        }
    }
}
