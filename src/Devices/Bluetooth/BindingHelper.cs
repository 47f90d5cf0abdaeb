/*
 * Runs a WMI query and reports whether one named property of the returned objects equals, or
 * contains, a given text, giving a three-way result instead of throwing.
 */
using System;
using System.Management;

namespace Rhino.PowerFun.Devices.Bluetooth
{
    public class WmiService
    {
        #region Public
        /// <summary>
        /// Checks objects in the order WMI returns them and stops at the first one that decides: a
        /// match returns Match, while a null property value returns NoMatch at once, even if a
        /// later object would have matched.
        /// </summary>
        public QueryPropertyMatchResult QueryPropertyMatch(string query, string propertyName, string propertyValue, bool exactMatch, bool logException = true)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    ManagementObjectCollection moc = searcher.Get();

                    foreach (ManagementObject mo in moc)
                    {
                        var property = mo.Properties[propertyName];
                        if (property.Value == null)
                        {
                            return QueryPropertyMatchResult.NoMatch;
                        }

                        if (exactMatch)
                        {
                            // Both the exact comparison and Contains are ordinal, so letter case
                            // must agree.
                            if (property.Value.ToString() == propertyValue)
                            {
                                return QueryPropertyMatchResult.Match;
                            }
                        }
                        else if (property.Value.ToString().Contains(propertyValue))
                        {
                            return QueryPropertyMatchResult.Match;
                        }
                    }
                }
            }
            catch (Exception ex)
            {                
                // Any failure, including a property name the objects lack, is reported as
                // Exception rather than thrown, and logged when asked.
                if (logException) System.Diagnostics.Trace.WriteLine(ex);
                return QueryPropertyMatchResult.Exception;
            }
            // Reached when no object matched, including an empty result set.
            return QueryPropertyMatchResult.NoMatch;
        }

        #endregion               
    }
}
