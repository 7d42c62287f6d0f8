/*
 * Builds a country list and looks up regions from the cultures installed on the machine.
 * GetCountryList turns every specific culture into a RegionInfo, drops repeats and caches the
 * result sorted by English region name. GetUserCountry and GetRegionInfoByName do their own
 * lookups and do not read that cache.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Common
{
    public static class Countries
    {
        public static List<RegionInfo> All = GetCountryList();
        private static List<RegionInfo> _countryList = null;
        /// <summary>
        /// Gets the country list.
        /// </summary>
        /// <returns></returns>
        public static List<RegionInfo> GetCountryList(){
            if (_countryList == null)
            {
                _countryList = new List<RegionInfo>();
                foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures).OrderBy(c => c.EnglishName))
                { //the list will contains dupliate objcts, which mean only an objcet will used.
                    try
                    {
                        if (!culture.IsNeutralCulture)
                        {
                            // Cultures whose LCID yields no region throw here, and the empty catch
                            // skips them without logging.
                            RegionInfo regionInfo = new RegionInfo(culture.LCID);
                            // RegionInfo equality compares region names, so several cultures of
                            // one region add only their first RegionInfo.
                            if (!_countryList.Contains(regionInfo))
                            {//check duplicate
                                _countryList.Add(regionInfo);
                            }
                        }
                    }
                    catch (System.Exception)
                    { }
                }
                // Re-sorts by region name; the culture-name sort of the loop only decides which
                // culture's RegionInfo is kept for each region.
                _countryList = _countryList.OrderBy(c => c.EnglishName).ToList();
                
            }
            return _countryList;
        }
        /// <summary>
        /// Gets the country.
        /// </summary>
        /// <returns></returns>
        public static string GetUserCountry(){  
            
            // Returns "Australia" when there is no current culture, when the culture is the
            // invariant one, or when its LCID has no region (ArgumentException); any other
            // exception propagates.
            if (CultureInfo.CurrentCulture != null)
            {
                try
                {
                    RegionInfo regionInfo = new RegionInfo(CultureInfo.CurrentCulture.LCID);
                    if (regionInfo.EnglishName == "(Invariant Country)")
                    {//invariant determined as "Australia"
                        return "Australia";
                    }
                    return regionInfo.EnglishName;
                }
                catch (System.ArgumentException)
                {
                    Log.Error("Culture: " + CultureInfo.CurrentCulture.EnglishName + " don't exist in the country list db. return default country name.");
                }
            }
            return "Australia";
        }
        /// <summary>
        /// Gets the region information by name.
        /// </summary>
        /// <param name="ucCountryName">Name of the uc country.</param>
        /// <returns></returns>
        public static RegionInfo GetRegionInfoByName(string ucCountryName) {
            // Matches by case-sensitive substring in the unsorted culture order, so a partial name
            // can match a longer country name. Returns null when nothing matches, and a null
            // argument throws from Contains.
            return CultureInfo.GetCultures(CultureTypes.AllCultures)
                        .Where(c => !c.IsNeutralCulture)
                        .Select(culture =>
                        {
                            try
                            {
                                return new RegionInfo(culture.LCID);
                            }
                            catch
                            {
                                return null;
                            }
                        })
                        .Where(ri => ri != null)
                        .FirstOrDefault(ri => ri.EnglishName.Contains(ucCountryName)); ;


        }
    }
}
