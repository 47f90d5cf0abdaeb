using Rhino.PowerFun.Helper;

namespace Rhino.PowerFun.Devices
{
    /// <summary>
    /// Base of every data source: keeps the sport and flag it was built with, and names the source
    /// by its custom name when one is set, else by its default name.
    /// </summary>
    public abstract class DataSourceBase
    {
        public readonly racerSportType sportType;
        public readonly bool isSensor;
        public string customSourceName;

        protected DataSourceBase(racerSportType sportType, bool isSensor)
        {
            this.sportType = sportType;
            this.isSensor = isSensor;
        }

        public abstract string getDefaultSourceName();

        public string getSourceName()
        {
            return string.IsNullOrEmpty(customSourceName) ? getDefaultSourceName() : customSourceName;
        }
    }
}
